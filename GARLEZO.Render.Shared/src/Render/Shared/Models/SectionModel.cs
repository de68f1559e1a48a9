/*
 * Holds one section's items in insertion order. Keys is a lookup set excluded from JSON, so only
 * Items is serialized and Keys must be rebuilt after deserializing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARLEZO.Render.Shared.Models
{
    public class SectionModel
    {
        [JsonIgnore]
        public HashSet<string> Keys { get; set; }

        public List<SectionItemModel> Items { get; set; }

        public SectionModel()
        {
            Keys = new HashSet<string>();
            Items = new List<SectionItemModel>();
        }
    }

    public class SectionItemModel
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
