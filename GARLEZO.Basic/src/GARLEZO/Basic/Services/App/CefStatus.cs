namespace GARLEZO.Basic.Services.App
{
    /// <summary>
    /// Values of IApp.WebViewStatus.
    /// </summary>
    public static class CefStatus
    {
        /// <summary>
        /// The web view is ready; any other value means it is still being prepared.
        /// </summary>
        public const int Run = 0;
    }
}
