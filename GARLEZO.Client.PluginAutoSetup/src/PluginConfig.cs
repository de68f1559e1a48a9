/*
 * Holds one plugin's settings: a numeric version, folder, integer max versions, a type string and
 * its render software kind.
 */
using System.Collections.Generic;

namespace GARLEZO
{
    class  PluginConfig
    {
        public double version { get; set; }
        public string folder { get; set; }
        public List<int> maxversions { get; set; }

        public string type { get; set; }

        public RenderSoftType soft_type { get; set; }
    }
}
