/*
 * Queries a payment trade's status by sending TradeNo as the tradeno form field. The reply's data
 * is read as a plain string and is not mapped to any model.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using GARLEZO.Basic.Services.WebApis;

    public class WxQueryStatusItem : ApiBasicItemForm<string>
    {
        public string TradeNo
        {
            get
            {
                return this.GetFormParamter("tradeno");
            }
            set
            {
                this.SetFormParamter("tradeno", value);
            }
        }

        public WxQueryStatusItem()
        {
            this.Url = "api/v1/pay/weixinpay/query";
        }
    }
}
