/*
 * Holds one process-wide flag, TransferSlowTime, shared by all callers through a static property.
 */
namespace GARLEZO.Renders.WebItems.Tasks
{
    public static class TransferItemStaticConfig
    {
        public static bool TransferSlowTime { get; set; }
    }
}
