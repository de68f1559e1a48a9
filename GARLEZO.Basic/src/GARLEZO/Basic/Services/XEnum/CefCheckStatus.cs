namespace GARLEZO.Basic.Services.XEnum
{
    /// <summary>
    /// IApp.CefStatus: whether the Chromium engine is in place.
    /// </summary>
    public enum CefCheckStatus
    {
        Install,
    }
}
