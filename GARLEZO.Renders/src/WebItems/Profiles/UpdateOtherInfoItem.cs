/*
 * Sends profile edits to the same user self URL that GetUserInfoItem reads from.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class UpdateOtherInfoItem : ApiBasicItemJson<UpdateOtherInfoModel>
    {
        public UpdateOtherInfoItem()
        {
            this.Url = "api/v1/aaa/user/self";
        }
    }
}
