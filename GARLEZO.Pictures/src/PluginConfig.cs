/*
 * Plain settings holder with a version number, a folder, a list of integer versions, a type string
 * and a render software type. It has no behavior of its own.
 */
using GARLEZO.Basic.Services;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using GARLEZO.Basic.Models;
using System.Windows.Documents;
using System.Windows.Controls;

namespace GARLEZO
{
    class PluginConfig
    {
        public double version { get; set; }
        public string folder { get; set; }
        public List<int> maxversions { get; set; }
        public string type { get; set; }
        public Render.Shared.Models.RenderSoftType soft_type { get; set; }
    }
}
