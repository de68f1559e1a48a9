/*
 * Starts a payment trade through a form request and parses the reply as a WxPayModel holding a QR
 * code and a trade number. Money goes into the amount form field and Coupon into the coupon form
 * field.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using GARLEZO.Basic.Services.WebApis;

    public class WxPayItem : ApiBasicItemForm<WxPayModel>
    {
        public string Money
        {
            get
            {
                return this.GetFormParamter("amount");
            }
            set
            {
                this.SetFormParamter("amount", value);
            }
        }

        public string Coupon
        {
            get
            {
                return this.GetFormParamter("coupon");
            }
            set
            {
                this.SetFormParamter("coupon", value);
            }
        }

        /// <summary>
        /// Unlike Money and Coupon, this value goes into the ordinary parameter set rather than the
        /// form fields.
        /// </summary>
        public string ChargeGift
        {
            get
            {
                return this.GetParamter("chargegift");
            }
            set
            {
                this.SetParamter("chargegift", value);
            }
        }

        public WxPayItem()
        {
            this.Url = "api/v1/pay/weixinpay/trade";
        }
    }
}
