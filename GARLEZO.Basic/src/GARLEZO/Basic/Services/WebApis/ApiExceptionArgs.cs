using System;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// The failure of a call: a WebException, an IOException, or what a handler threw.
    /// </summary>
    public class ApiExceptionArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public ApiExceptionArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
