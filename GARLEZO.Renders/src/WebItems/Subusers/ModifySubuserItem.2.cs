/*
 * Sends a ModifySubuserModel as JSON to the endpoint that updates a subaccount's details.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 修改子账户子接口
    /// </summary>
    public class ModifySubuserItem : ApiBasicItemJson<ModifySubuserModel>
    {
        public ModifySubuserItem()
        {
            Url = "/api/v1/aaa/affiliateaccount/updatesubuserinfo";
        }
    }
}
