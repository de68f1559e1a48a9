/*
 * Captcha reply. SendSmsItem sends CaptchaID back as captchaid together with the typed value.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    public class GetSmsCaptchaModel
    {
        public string CaptchaID { get; set; }
        public string CaptchaImage { get; set; }
    }
}
