/*
 * Request body for mail deletion, serialized with the id list under the key mail_id.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class DelMailModel
    {
        [JsonProperty("mail_id")]
        public List<long> MailId { get; set; }
    }
}
