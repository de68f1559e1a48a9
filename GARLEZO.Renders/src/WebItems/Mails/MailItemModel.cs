/*
 * One mail summary. Id comes from IdModel, and the two timestamps and user_status are mapped from
 * snake_case JSON keys.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Renders.Models.Commons;
    using Newtonsoft.Json;

    public class MailItemModel : IdModel
    {
        public int AppType { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Kept as a raw long, and nothing here converts its unit.
        /// </summary>
        [JsonProperty("create_time")]
        public long CreateTime { get; set; }

        [JsonProperty("last_update_time")]
        public long LastUpdateTime { get; set; }

        public int Status { get; set; }

        [JsonProperty("user_status")]
        public int UserStatus { get; set; }
    }
}
