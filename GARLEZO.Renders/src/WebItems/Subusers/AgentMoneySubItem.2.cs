/*
 * Sends a MoneyHandleModel as JSON to the endpoint that takes balance back from a subaccount.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 代理商回收子账户可用余额
    /// </summary>
    public class AgentMoneySubItem : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneySubItem()
        {
            Url = "api/v1/aaa/affiliateaccount/subuserbalancesub";
        }
    }
}
