/*
 * Fetches the parent account's details into UserInfoModel from the parent user endpoint set in the
 * constructor.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Servers;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取父账户信息项
    /// </summary>
    public class GetParentUserItem : ApiBasicItemResultData<UserInfoModel>
    {
        public GetParentUserItem() : base()
        {
            Url = "api/v1/aaa/user/parent";
        }
    }
}
