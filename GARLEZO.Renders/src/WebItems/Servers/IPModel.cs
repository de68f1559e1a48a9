/*
 * Holds one data-center interface with its ISP, traffic rates and link limits. It reports spare
 * download and upload capacity scaled to 10000.
 */
namespace GARLEZO.Renders.WebItems.Servers
{
    internal class IPModel
    {
        public string IP { get; set; }
        public long Time { get; set; }
        public ISPCate ISP { get; set; }
        public double RXBPS { get; set; } 
        public double TXBPS { get; set; } 
        public double RXBPS2 { get; set; } 
        public double TXBPS2 { get; set; }
        public int MaxDownload { get; set; } 
        public int MaxUpload { get; set; } 
        public int LinkType { get; set; } 
        public string ToShow()
        {
            return $"{IP}:{ISP}";
        }
        private static int CalcCanValue(int max, double used)
        {
            // Example: max 100 and used 25 give 75 / 100 * 10000 = 7500; usage above max gives a
            // negative value.
            return (int)((max - used) / max * 10000);
        }
        public int GetCanDownloadProc() 
        {
            return CalcCanValue(MaxDownload, TXBPS);
        }
        public int GetCanUploadProc() 
        {
            return CalcCanValue(MaxUpload, RXBPS);
        }
    }
}
