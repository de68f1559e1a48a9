/*
 * Requests the promotion list with an explicit POST and parses the reply's data as a list of
 * PromotionModel.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using GARLEZO.Basic.Services.WebApis;
    using System.Collections.Generic;

    public class GetPromotionItem : ApiBasicItemResultData<List<PromotionModel>>
    {
        public GetPromotionItem()
        {
            this.Url = "/api/v1/pay/promotion/";
            this.Method = "POST";
        }
    }
}
