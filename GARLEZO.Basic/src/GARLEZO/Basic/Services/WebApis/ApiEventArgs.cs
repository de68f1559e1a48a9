using System;
using System.Net;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// The parsed reply of a call, with its raw text and HTTP details.
    /// </summary>
    public class ApiEventArgs<T> : EventArgs
    {
        public T ResultData { get; private set; }

        public string RawData { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public CookieCollection Cookies { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        public ApiEventArgs(T resultData)
        {
            ResultData = resultData;
        }

        public ApiEventArgs(T resultData, WebHeaderCollection headers, CookieCollection cookies, string rawData, HttpStatusCode statusCode) : this(resultData)
        {
            Headers = headers;
            Cookies = cookies;
            RawData = rawData;
            StatusCode = statusCode;
        }
    }
}
