/*
 * Reply of the payment trade call: QR code text and a trade number, the same kind of value
 * WxQueryStatusItem sends as tradeno.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    public class WxPayModel
    {
        public string QrCode { get; set; }

        public string TradeNo { get; set; }
    }
}
