/*
 * Defines a request item that checks a username, with the result read into UsernameCheckModel's
 * valid and exist flags.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class CheckUsernameItem : ApiBasicItemResultData<UsernameCheckModel>
    {
        /// <summary>
        /// Stored as the request parameter "username".
        /// </summary>
        public string Username
        {
            get => GetParamter("username");
            set => SetParamter("username", value);
        }

        public CheckUsernameItem()
        {
            Url = "api/v1/aaa/checkusername";
        }
    }

    public class UsernameCheckModel
    {
        public bool valid { get; set; }
        public bool exist { get; set; }
    }
}
