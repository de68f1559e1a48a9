/*
 * Sends a RegisterModel as JSON to the register endpoint with UsedCookie turned off.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class RegisterAccountItem : ApiBasicItemJson<RegisterModel>
    {
        public RegisterAccountItem()
        {
            this.Url = "api/v1/aaa/register";
            this.UsedCookie = false;
        }
    }
}
