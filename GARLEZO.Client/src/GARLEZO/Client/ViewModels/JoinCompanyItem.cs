using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Client.ViewModels
{
    /// <summary>
    /// Applies to join a company; the company accepts or refuses later. Refusals come back as the
    /// codes 85 (already a member), 86 (applied less than 7 days ago) and 87 (refused twice within
    /// 7 days).
    /// </summary>
    public class JoinCompanyItem : ApiBasicItemJson<ApplyToCompanyModel>
    {
        public JoinCompanyItem()
        {
            this.Url = "api/v1/aaa/company/apply";
        }
    }
}
