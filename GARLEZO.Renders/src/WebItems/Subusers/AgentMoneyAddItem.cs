/*
 * Request item that adds picture and video balance to a sub-account through the affiliate-account
 * path, using MoneyHandleModel.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class AgentMoneyAddItem : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneyAddItem()
        {
            Url = "api/v1/aaa/affiliateaccount/subuserbalanceadd";
        }
    }
}
