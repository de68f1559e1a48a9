/*
 * Paging envelope shared by the mail list and message list calls. TItemModel is the row type held
 * in List.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class MailItemPageModel<TItemModel>
    {
        [JsonProperty("total_page")]
        public int TotalPage { get; set; }

        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        public int Page { get; set; }

        public int Count { get; set; }

        public List<TItemModel> List { get; set; }
    }
}
