using System;

namespace GARLEZO.Basic.Models.Exceptions
{
    /// <summary>
    /// Thrown from a call's handlers or steps to send the call again.
    /// </summary>
    public class RestartCallException : Exception
    {
        public RestartCallException()
        {
        }
    }
}
