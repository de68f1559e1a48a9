/*
 * One CacheTree section. Items holds the ordered key/value pairs that JSON stores, and Keys is an
 * unserialized set that CacheTree keeps in step with Items for lookups.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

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
