/*
 * Format strings for the names of two pipes, one for each direction, plus a fixed event text.
 */
namespace GARLEZO.Render.Shared.Models
{
    class ConstText
    {
        public const string Client2ServerTextFormat = "{0}.renderconfig_pipe_c2s_{1}";
        public const string Server2ClientTextFormat = "{0}.renderconfig_pipe_s2c_{1}";
        public const string TextEvent = "____";
    }
}
