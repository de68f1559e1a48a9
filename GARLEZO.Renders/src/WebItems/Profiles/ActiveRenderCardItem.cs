/*
 * Request item that activates one of the user's own coupons, sending its id as an IdModel.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Profiles
{
    public class ActiveRenderCardItem : ApiBasicItemJson<IdModel>
    {
        public ActiveRenderCardItem()
        {
            Url = "api/v1/pay/coupon/my/activate";
        }
    }
}
