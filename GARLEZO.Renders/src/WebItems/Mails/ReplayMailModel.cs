/*
 * Defines the body of a mail reply: mail ID, content type and text.
 */
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Mails
{
    public class ReplayMailModel
    {
        [JsonProperty(PropertyName = "mail_id")]
        public long MailId { get; set; }

        [JsonProperty(PropertyName = "content_type")]
        public int ContentType { get; set; }

        /// <summary>
        /// Has no JsonProperty, so it keeps its default serialized name.
        /// </summary>
        public string Content { get; set; }

    }
}
