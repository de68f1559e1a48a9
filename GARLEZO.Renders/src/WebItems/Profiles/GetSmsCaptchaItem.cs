/*
 * Requests a captcha and parses the reply into a GetSmsCaptchaModel with its id and image.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class GetSmsCaptchaItem : ApiBasicItemResultData<GetSmsCaptchaModel>
    {
        public GetSmsCaptchaItem()
        {
            this.Url = "api/v1/aaa/captcha";
        }
    }
}
