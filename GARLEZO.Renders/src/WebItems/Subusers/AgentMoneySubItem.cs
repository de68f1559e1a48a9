/*
 * Request item that subtracts sub-account balance through the affiliate-account path, using
 * MoneyHandleModel.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class AgentMoneySubItem : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneySubItem()
        {
            Url = "api/v1/aaa/affiliateaccount/subuserbalancesub";
        }
    }
}
