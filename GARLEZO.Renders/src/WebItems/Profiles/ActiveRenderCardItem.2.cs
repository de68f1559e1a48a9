/*
 * Sends an IdModel as JSON to the endpoint that activates one of the caller's render coupons.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 激活渲染券子接口
    /// </summary>
    public class ActiveRenderCardItem : ApiBasicItemJson<IdModel>
    {
        public ActiveRenderCardItem():base()
        {
            Url = "api/v1/pay/coupon/my/activate";
        }
    }
}
