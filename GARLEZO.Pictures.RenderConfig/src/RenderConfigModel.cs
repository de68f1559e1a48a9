using Newtonsoft.Json;
using System.IO;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// The program's settings kept between runs (MainWindow.CurrentConfig). App writes it as JSON
    /// to MainWindow.ConfigFilePath when the plugin reports "submitEnd"; the next start reads it.
    /// </summary>
    public class RenderConfigModel
    {
        /// <summary>
        /// Whether ticking night mode shows NightTipWnd (its NextTip).
        /// </summary>
        public bool NightTip { get; set; } = true;

        /// <summary>
        /// Night mode as last submitted; the window starts with it.
        /// </summary>
        public bool IsNightMode { get; set; }

        /// <summary>
        /// A missing file gives the defaults.
        /// </summary>
        public static RenderConfigModel Load(string path)
        {
            if (File.Exists(path))
                return JsonConvert.DeserializeObject<RenderConfigModel>(File.ReadAllText(path)) ?? new RenderConfigModel();
            return new RenderConfigModel();
        }
    }
}
