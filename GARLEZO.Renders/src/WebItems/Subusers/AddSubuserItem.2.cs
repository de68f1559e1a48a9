/*
 * Sends an AddSubuserModel as JSON to the endpoint that adds a subaccount.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 添加子账户子接口
    /// </summary>
    public class AddSubuserItem : ApiBasicItemJson<AddSubuserModel>
    {
        public AddSubuserItem()
        {
            Url = "api/v1/aaa/affiliateaccount/addsubuser";
        }
    }
}
