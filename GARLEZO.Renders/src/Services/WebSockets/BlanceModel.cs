/*
 * Holds an old and a new balance as whole numbers.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class BlanceModel
    {
        public int OldBlance { get; set; }
        public int NewBlance { get; set; }
    }
}
