/*
 * Sends a DelMailModel as a JSON body to the mail delete endpoint.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Basic.Services.WebApis;

    public class DelMailItem : ApiBasicItemJson<DelMailModel>
    {
        public DelMailItem()
        {
            this.Url = "api/v1/aaa/mail/del";
        }
    }
}
