/*
 * Carries a job id and a numeric id; with DefaultValueHandling.Ignore, an ID of 0 is left out of
 * the serialized JSON.
 */
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class HandleJobIdModel
    {
        public string JobId { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long ID { get; set; }
    }
}
