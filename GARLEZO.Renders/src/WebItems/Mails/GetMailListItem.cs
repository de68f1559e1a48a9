/*
 * Requests one page of mail summaries and parses the reply's data as a page of MailItemModel. Page
 * and Count are strings held as the page and count request parameters.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Basic.Services.WebApis;

    public class GetMailListItem : ApiBasicItemResultData<MailItemPageModel<MailItemModel>>
    {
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

        public string Count
        {
            get
            {
                return this.GetParamter("count");
            }
            set
            {
                this.SetParamter("count", value);
            }
        }

        public GetMailListItem()
        {
            this.Url = "api/v1/aaa/mail/list";
        }
    }
}
