/*
 * Sends a card id and password as a JSON UsedRechargeCardModel to the card trade endpoint.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using GARLEZO.Basic.Services.WebApis;

    public class UseRechargeCardItem : ApiBasicItemJson<UsedRechargeCardModel>
    {
        public UseRechargeCardItem()
        {
            this.Url = "api/v1/pay/card/trade";
        }
    }
}
