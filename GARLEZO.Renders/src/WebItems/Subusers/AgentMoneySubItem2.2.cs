/*
 * Same as AgentMoneySubItem, but posts to the subaccount balance sub path.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 代理商回收子账户可用余额
    /// </summary>
    public class AgentMoneySubItem2 : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneySubItem2()
        {
            Url = "/api/v1/aaa/subaccount/balance/sub";
        }
    }
}
