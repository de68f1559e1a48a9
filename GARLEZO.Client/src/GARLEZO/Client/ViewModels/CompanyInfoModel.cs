using Newtonsoft.Json;

namespace GARLEZO.Client.ViewModels
{
    /// <summary>
    /// The company a search found; CompanyId 0 means none was found.
    /// </summary>
    public class CompanyInfoModel
    {
        [JsonProperty("company_id")]
        public long CompanyId { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }
    }
}
