/*
 * Sends a ForgotPwdModel as JSON to the endpoint that only mails the password recovery
 * verification.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 忘记密码发送验证邮件项；
    /// 仅用于发送找回密码的验证邮件，修改密码动作不在该接口完成
    /// </summary>
    public class ForgotPwdItem : ApiBasicItemJson<ForgotPwdModel>
    {
        public ForgotPwdItem():base()
        {
            Url = "api/v1/aaa/password/forgot";
        }
    }
}
