using GARLEZO.Renders.Services.WebSockets;

namespace GARLEZO.Renders.Services.App
{
    /// <summary>
    /// Switches the service sets at run time.
    /// </summary>
    public static class StaticSwicthes
    {
        /// <summary>
        /// Write the fuller logs (as the service's "other.change" OutputVerboseLog says).
        /// </summary>
        public static bool LogPlus => ClientConfigController.OutputVerboseLog;
    }
}
