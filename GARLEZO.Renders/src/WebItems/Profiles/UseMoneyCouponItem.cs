/*
 * Sends a simple request to the coupon trade endpoint with the coupon id under id, using the same
 * endpoint and parameter as the PayInfos class of the same name.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class UseMoneyCouponItem : ApiBasicItemSimple
    {
        public string Id
        {
            get
            {
                return this.GetParamter("id");
            }
            set
            {
                this.SetParamter("id", value);
            }
        }

        public UseMoneyCouponItem()
        {
            this.Url = "api/v1/pay/coupon/my/trade";
        }
    }
}
