/*
 * Fetches, with a GET, one page of messages inside a single mail and parses the reply as a page of
 * MsgItemModel. The mail is chosen by MailId and the page by Page.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Basic.Services.WebApis;

    public class GetMailMsgListItem : ApiBasicItemResultData<MailItemPageModel<MsgItemModel>>
    {
        /// <summary>
        /// Stored under the parameter key id, not mail_id as in the delete body.
        /// </summary>
        public string MailId
        {
            get
            {
                return this.GetParamter("id");
            }
            set
            {
                this.SetParamter("id", value);
            }
        }

        public string Page
        {
            get
            {
                return this.GetParamter("page");
            }
            set
            {
                this.SetParamter("page", value);
            }
        }

        public GetMailMsgListItem()
        {
            this.Method = "GET";
            this.Url = "api/v1/aaa/mail/msg";
        }
    }
}
