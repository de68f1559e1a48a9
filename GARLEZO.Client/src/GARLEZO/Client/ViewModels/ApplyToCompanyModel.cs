namespace GARLEZO.Client.ViewModels
{
    /// <summary>
    /// The company the user applies to join.
    /// </summary>
    public class ApplyToCompanyModel
    {
        public long company_id { get; set; }
    }
}
