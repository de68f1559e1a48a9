/*
 * Base data-center record; Json.NET fills Port from the JSON field UserPort, and the other fields
 * keep their names.
 */
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Servers
{
    public class DataCenterModel
    {
        public int Id { get; set; } 
        public bool NotAvailable { get; set; } 
        [JsonProperty("UserPort")]
        public int Port { get; set; }
        public bool Deleted { get; set; }
        public bool PowerOff { get; set; } 
    }
}
