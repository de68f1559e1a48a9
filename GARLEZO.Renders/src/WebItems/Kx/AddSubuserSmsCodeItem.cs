/*
 * Defines a request item that asks the subuser-add SMS endpoint to send a code to SubAccountPhone,
 * passing a captcha ID and value with the request.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class AddSubuserSmsCodeItem : ApiBasicItemJson<AddSubuserSmsCodeModel>
    {
        public AddSubuserSmsCodeItem()
        {
            Url = "/api/v1/aaa/affiliateaccount/addsubusersendmsg";
        }

    }

    public class AddSubuserSmsCodeModel
    {
        public string SubAccountPhone
        {
            get;
            set;
        }

        public string captchaid
        {
            get;
            set;
        }
        public string captchavalue
        {
            get;
            set;
        }
    }
}
