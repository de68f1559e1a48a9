/*
 * One message within a mail, with a type code, text content, creation time read from create_time,
 * and a direction code stored as an int.
 */
namespace GARLEZO.Renders.WebItems.Mails
{
    using GARLEZO.Renders.Models.Commons;
    using Newtonsoft.Json;

    public class MsgItemModel : IdModel
    {
        public int Type { get; set; }

        public string Content { get; set; }

        [JsonProperty("create_time")]
        public long CreateTime { get; set; }

        public int Direction { get; set; }
    }
}
