/*
 * Describes the request that activates a redeem code, sending an ActivateRedeemCodeModel of app
 * type and code to the pay service's redeem-code activation path.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Profiles
{
    public class ActivateRedeemCodeItem : ApiBasicItemJson<ActivateRedeemCodeModel>
    {
        public ActivateRedeemCodeItem()
        {
            Url = "api/v1/pay/redeemcode/activate";
        }
    }

    public class ActivateRedeemCodeModel
    {
        public int AppType { get; set; }
        public string Code { get; set; }
    }
}
