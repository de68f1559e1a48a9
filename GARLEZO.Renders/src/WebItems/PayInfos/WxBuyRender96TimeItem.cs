namespace GARLEZO.Renders.WebItems.PayInfos
{
    using GARLEZO.Basic.Services.WebApis;

    /// <summary>
    /// Creates a WeChat Pay trade for the 100-hour 96 render pack and returns its QR code and trade
    /// number, as WxPayItem does for a recharge. Amount and app type are those of the Alipay
    /// purchase of the same pack.
    /// </summary>
    public class WxBuyRender96TimeItem : ApiBasicItemForm<WxPayModel>
    {
        public WxBuyRender96TimeItem()
        {
            this.Url = "api/v1/pay/weixinpay/buyrender96time";
            this.SetFormParamter("apptype", "1");
            this.SetFormParamter("amount", "100");
        }
    }
}
