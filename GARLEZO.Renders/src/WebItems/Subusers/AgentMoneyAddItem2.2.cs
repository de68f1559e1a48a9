/*
 * Same as AgentMoneyAddItem with the same body, but it posts to the subaccount balance add path.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 代理商分配可用余额给子账户项
    /// </summary>
    public class AgentMoneyAddItem2 : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneyAddItem2()
        {
            Url = "/api/v1/aaa/subaccount/balance/add";
        }
    }
}
