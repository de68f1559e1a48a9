/*
 * Result of the mail count call: a total read from total_count and a list of mail summaries.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class InitMailInfoModel
    {
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        public List<MailItemModel> List { get; set; }
    }
}
