/*
 * Request item sending a MoneyHandleModel to the subaccount balance sub path, beside the
 * affiliate-account variant.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class AgentMoneySubItem2 : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneySubItem2()
        {
            Url = "/api/v1/aaa/subaccount/balance/sub";
        }
    }
}
