namespace GARLEZO.Basic.Services.WebSockets
{
    /// <summary>
    /// Reason a socket session ended; the user was logged in elsewhere.
    /// </summary>
    public enum WebSocketSessionError
    {
        /// <summary>
        /// 被强制登陆了
        /// </summary>
        KilledUserLogin,
        /// <summary>
        /// 会话已失效，需要重新登录
        /// </summary>
        Relogin
    }
}
