/*
 * Asks the server to send an SMS code to Phone, passing a captcha id and the typed captcha value
 * as parameters. All three are strings stored under lower-case keys.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class SendSmsItem : ApiBasicItemSimple
    {
        public string Phone
        {
            get
            {
                return this.GetParamter("phone");
            }
            set
            {
                this.SetParamter("phone", value);
            }
        }

        /// <summary>
        /// Matches the CaptchaID field that the captcha call returns.
        /// </summary>
        public string CaptchaID
        {
            get
            {
                return this.GetParamter("captchaid");
            }
            set
            {
                this.SetParamter("captchaid", value);
            }
        }

        public string CaptchaValue
        {
            get
            {
                return this.GetParamter("captchavalue");
            }
            set
            {
                this.SetParamter("captchavalue", value);
            }
        }

        public SendSmsItem()
        {
            this.Url = "api/v1/aaa/sms";
        }
    }
}
