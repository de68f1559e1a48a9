/*
 * Sends a ReplayMailModel as JSON to the mail send endpoint.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Basic.Services.WebApis;

    public class SendMsgToMailItem : ApiBasicItemJson<ReplayMailModel>
    {
        /// <summary>
        /// Nothing in this class assigns it, and it is not a request parameter.
        /// </summary>
        public long NewMsgId { get; set; }

        public SendMsgToMailItem()
        {
            this.Url = "api/v1/aaa/mail/send";
        }
    }
}
