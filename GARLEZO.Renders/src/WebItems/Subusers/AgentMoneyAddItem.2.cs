/*
 * Sends a MoneyHandleModel as JSON to the endpoint that moves balance to a subaccount.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 代理商分配可用余额给子账户项
    /// </summary>
    public class AgentMoneyAddItem : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneyAddItem()
        {
            Url = "api/v1/aaa/affiliateaccount/subuserbalanceadd";
        }
    }
}
