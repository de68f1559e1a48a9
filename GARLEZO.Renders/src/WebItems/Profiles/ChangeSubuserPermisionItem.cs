/*
 * Sends a ChangeSubuserPermisionModel as JSON to the endpoint that sets a subaccount's permission.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 修改子账户权限
    /// </summary>
    public class ChangeSubuserPermisionItem : ApiBasicItemJson<ChangeSubuserPermisionModel>
    {
        public ChangeSubuserPermisionItem():base()
        {
            Url = "api/v1/aaa/subaccount/setpermission";
        }
    }
}
