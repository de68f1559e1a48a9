/*
 * Requests the promotions tied to a register code, parsed into the same PromotionModel list as the
 * general promotion call.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using GARLEZO.Basic.Services.WebApis;
    using System.Collections.Generic;

    public class GetRegCodePromotionItem : ApiBasicItemResultData<List<PromotionModel>>
    {
        public GetRegCodePromotionItem()
        {
            this.Url = "/api/v1/pay/registercode/promotion/get";
        }
    }
}
