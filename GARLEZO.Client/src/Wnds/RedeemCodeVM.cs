/*
 * Plain data for one redeem code row: its index, code text and activation time.
 */
namespace GARLEZO.Client.Views.Wnds
{
    internal class RedeemCodeVM
    {
        public int Index { get; set; }
        public string RCode { get; set; }
        public string ActiveTime { get; set; }
    }
}
