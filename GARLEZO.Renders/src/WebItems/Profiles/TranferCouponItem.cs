/*
 * Sends a TranferCouponModel as JSON to the coupon transfer endpoint.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class TranferCouponItem : ApiBasicItemJson<TranferCouponModel>
    {
        public TranferCouponItem()
        {
            this.Url = "api/v1/pay/coupon/my/transfer";
        }
    }
}
