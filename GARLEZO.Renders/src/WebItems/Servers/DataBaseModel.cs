/*
 * Plain status record: availability and OK flags, a replay lag, a long update time and a state
 * string.
 */
namespace GARLEZO.Renders.WebItems.Servers
{
    internal class DataBaseModel
    {
        public bool NotAvailable { get; set; } 
        public int ReplayLag { get; set; } 
        public bool StatusOK { get; set; } 
        public long UpdateTime { get; set; } 
        public string State { get; set; } 
    }
}
