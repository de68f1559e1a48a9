/*
 * Request item that changes the account password by sending a ChangePwdSenderModel to the password
 * change path.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Profiles
{
    public class ChangePwdItem : ApiBasicItemJson<ChangePwdSenderModel>
    {
        public ChangePwdItem()
        {
            Url = "api/v1/aaa/password/change";
        }
    }
}
