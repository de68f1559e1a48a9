// GARLEZO.Renders' RenderPipe uses ConstText and the EventModel wire record.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GARLEZO.Renders")]

namespace GARLEZO.Render.Shared.Services.Configs
{
    /// <summary>
    /// Format strings take two arguments, filling {0} and {1} in order.
    /// </summary>
    class ConstText
    {
        /// <summary>
        /// Client-to-server and server-to-client names differ only in the c2s/s2c marker.
        /// </summary>
        public const string Client2ServerTextFormat = "{0}.renderconfig_pipe_c2s_{1}";

        public const string Server2ClientTextFormat = "{0}.renderconfig_pipe_s2c_{1}";

        public const string TextEvent = "____";

    }
}
