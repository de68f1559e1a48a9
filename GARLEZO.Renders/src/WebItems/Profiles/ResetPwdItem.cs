/*
 * Sends a ResetPwdModel as JSON to the password reset endpoint.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class ResetPwdItem : ApiBasicItemJson<ResetPwdModel>
    {
        public ResetPwdItem()
        {
            this.Url = "api/v1/aaa/password/reset";
        }
    }
}
