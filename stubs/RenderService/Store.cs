// Data of the stand-in service (see Program.cs), kept in memory.
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        private readonly object sync = new object();
        private readonly List<JsonObject> versions = new List<JsonObject>();
        private readonly List<JsonNode> uninstallInfos = new List<JsonNode>();

        public void AddUninstallInfo(JsonNode info)
        {
            lock (sync)
            {
                uninstallInfos.Add(info);
            }
        }

        public void AddVersions(JsonArray array)
        {
            lock (sync)
            {
                versions.AddRange(array.OfType<JsonObject>().Select(m => (JsonObject)m.DeepClone()));
            }
        }

        /// <summary>
        /// Versions of a type, newest first: null when the type has none at all. An app type, when
        /// asked for, must match; a version with a level goes only to that level.
        /// </summary>
        public List<JsonObject> GetVersions(int type, int? appType, string level, int count)
        {
            lock (sync)
            {
                var ofType = versions.Where(m => (int?)m["type"] == type).ToList();
                if (ofType.Count == 0)
                {
                    return null;
                }
                return ofType
                    .Where(m => appType == null || m["apptype"] == null || (int?)m["apptype"] == appType)
                    .Where(m => m["level"] == null || (string)m["level"] == level)
                    .OrderByDescending(m => Version.Parse((string)m["version"]))
                    .Take(count)
                    .Select(m => (JsonObject)m.DeepClone())
                    .ToList();
            }
        }
    }
}
