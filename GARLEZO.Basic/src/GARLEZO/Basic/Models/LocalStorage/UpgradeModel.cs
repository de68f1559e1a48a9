using System.Collections.Generic;

namespace GARLEZO.Basic.Models.LocalStorage
{
    /// <summary>
    /// A found upgrade as kept on this machine: for the client, or for a plugin (PluginId).
    /// </summary>
    public class UpgradeModel
    {
        public UpgradeType UpdateType { get; set; }

        /// <summary>
        /// 插件名称, for plugin upgrades.
        /// </summary>
        public string PluginId { get; set; }

        public string NewVersion { get; set; }

        public string Log { get; set; }

        public string CreateTime { get; set; }

        public string DownloadUrl { get; set; }

        public bool IsMust { get; set; }

        /// <summary>
        /// The user chose not to be told of this version again.
        /// </summary>
        public bool IsIgnored { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
