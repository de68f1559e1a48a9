using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 忘记密码发送验证邮件项；
    /// </summary>
    public class ForgotPwdModel
    {
        /// <summary>
        /// 账户名或账户邮箱。
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// 账户手机号
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 图形验证码的key
        /// </summary>
        public string captchaid { get; set; }
        /// <summary>
        /// 图形验证码的值
        /// </summary>
        public string captchavalue { get; set; }
     }
}
