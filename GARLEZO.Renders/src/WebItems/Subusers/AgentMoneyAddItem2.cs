/*
 * Request item sending a MoneyHandleModel to the subaccount balance add path, beside the
 * affiliate-account variant.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class AgentMoneyAddItem2 : ApiBasicItemJson<MoneyHandleModel>
    {
        public AgentMoneyAddItem2()
        {
            Url = "/api/v1/aaa/subaccount/balance/add";
        }
    }
}
