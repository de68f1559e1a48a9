using System;

namespace GARLEZO.Basic.Services.WebSockets
{
    /// <summary>
    /// Returned (or thrown) by an action to end the websocket client: the reply carries the error,
    /// then the socket is closed and not opened again.
    /// </summary>
    public class WebSocketControllerException : Exception
    {
        public WebSocketSessionError Error { get; private set; }

        public WebSocketControllerException(WebSocketSessionError error) : base(error.ToString())
        {
            Error = error;
        }
    }
}
