/*
 * Holds a single day offset, OffsetDay, as a whole number.
 */
using GARLEZO.Basic.Services.WebSockets;

namespace GARLEZO.Renders.Services.WebSockets
{
    public class LogGetterModel
    {
        public int OffsetDay { get; set; }
    }
}
