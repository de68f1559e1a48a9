/*
 * Sends an ActivateRedeemCodeModel as the JSON body to the redeem code activation endpoint that
 * the constructor sets.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 激活充值码
    /// </summary>
    public class ActivateRedeemCodeItem : ApiBasicItemJson<ActivateRedeemCodeModel>
    {
        public ActivateRedeemCodeItem()
        {
            Url = "api/v1/pay/redeemcode/activate";
        }
    }
}
