/*
 * Fetches the mail count with a GET and lets callers check whether the login it was created under
 * is still the current one.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Basic.Services.WebApis;

    public class GetInitMailInfosItem : ApiBasicItemResultData<InitMailInfoModel>
    {
        /// <summary>
        /// Login index captured at construction for ShowMails to compare. Example: built at index
        /// 3, then a new login raises the index to 4, so ShowMails returns false.
        /// </summary>
        private int loginIndex;
        public GetInitMailInfosItem()
        {
            this.Url = "api/v1/aaa/mail/count";
            this.Method = "GET";
            this.loginIndex = ApiBasic.S_LoginIndex;
        }

        public bool ShowMails()
        {
            return this.loginIndex == ApiBasic.S_LoginIndex;
        }
    }
}
