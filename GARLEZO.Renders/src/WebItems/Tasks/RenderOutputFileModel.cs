/*
 * Describes one render output file by name and size, and shows it in the debugger as the name
 * followed by the size text in brackets.
 */
using GARLEZO.Basic.Services.Extends;
using Newtonsoft.Json;
using System.Diagnostics;

namespace GARLEZO.Renders.WebItems.Tasks
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class RenderOutputFileModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        private string GetDebuggerDisplay()
        {
            return Name + "[" + Size.ToShowSizeText() + "]";
        }
    }
}
