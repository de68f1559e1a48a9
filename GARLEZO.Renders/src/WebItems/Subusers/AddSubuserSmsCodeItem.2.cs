/*
 * Sends the subaccount's phone as JSON to request the SMS code needed to add a subaccount.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 添加子账户时需要输入的短信验证码子接口
    /// </summary>
    class AddSubuserSmsCodeItem : ApiBasicItemJson<AddSubuserSmsCodeModel>
    {
        public AddSubuserSmsCodeItem()
        {
            Url = "/api/v1/aaa/affiliateaccount/addsubusersendmsg";
        }
    }

}
