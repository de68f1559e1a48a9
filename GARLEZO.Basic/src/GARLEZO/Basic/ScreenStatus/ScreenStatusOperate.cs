namespace GARLEZO.Basic.ScreenStatus
{
    /// <summary>
    /// How a message raised without a window of its own treats the screen; passed as the
    /// message's sender.
    /// </summary>
    public enum ScreenStatusOperate
    {
        /// <summary>
        /// Only brings the client to the foreground, as opening a modal window does.
        /// </summary>
        JustForegroundByOpenModelWindowScreen
    }
}
