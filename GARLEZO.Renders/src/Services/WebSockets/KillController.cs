/*
 * Answers two socket controller calls. While a logout is unfinished, Session starts a relogin and
 * returns null; otherwise it waits half a second and returns a Relogin error. WebSocket raises
 * OtherLoginKilledThis before returning the same error.
 */
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Renders.WebItems.Profiles;
using System;

namespace GARLEZO.Renders.Services.WebSockets
{
    public class KillController : GARLEZO.Basic.Services.WebSockets.ControllerBasic
    {
        /// <summary>
        /// Static, so handlers stay attached across instances.
        /// </summary>
        public static event EventHandler OtherLoginKilledThis;

        public object Session()
        {
            if (LogoutItem.LogoutComplate == false)
            {
                Basic.Services.WebApis.SesstionServices.DoRelogin();
                return null;
            }
            System.Threading.Thread.Sleep(500);
            return new GARLEZO.Basic.Services.WebSockets.WebSocketControllerException(WebSocketSessionError.Relogin);
        }
        public object WebSocket()
        {
            OtherLoginKilledThis?.Invoke(this, EventArgs.Empty);
            return new GARLEZO.Basic.Services.WebSockets.WebSocketControllerException(WebSocketSessionError.Relogin);
        }
    }
}
