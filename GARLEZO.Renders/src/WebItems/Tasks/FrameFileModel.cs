/*
 * Describes one file entry, a name and a size, read from the JSON keys "name" and "size".
 */
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class FrameFileModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
