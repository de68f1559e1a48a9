using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Client.ViewModels
{
    /// <summary>
    /// Looks up a company by the id the user typed.
    /// </summary>
    public class SearchCompanyItem : ApiBasicItemResultData<CompanyInfoModel>
    {
        public string CompanyId
        {
            get
            {
                return this.GetParamter("company_id");
            }
            set
            {
                this.SetParamter("company_id", value);
            }
        }

        public SearchCompanyItem()
        {
            this.Url = "api/v1/aaa/company/search";
        }
    }
}
