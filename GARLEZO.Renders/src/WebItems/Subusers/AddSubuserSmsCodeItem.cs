/*
 * Internal request item that sends a sub-account phone number to the affiliate account's
 * addsubusersendmsg path.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;

namespace GARLEZO.Renders.WebItems.Subusers
{
    class AddSubuserSmsCodeItem : ApiBasicItemJson<AddSubuserSmsCodeModel>
    {
        public AddSubuserSmsCodeItem()
        {
            Url = "/api/v1/aaa/affiliateaccount/addsubusersendmsg";
        }
    }

    class AddSubuserSmsCodeModel
    {
        public string SubAccountPhone { get; set; }
    }

}
