// Stand-in for the rendering service (not the real service): the static JSON files that the
// clients read from the API host, as a /stub/ route puts them, and the planned maintenance windows
// from which the maintenance files are computed; kept in memory.
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        private readonly Dictionary<string, JsonNode> staticFiles = new Dictionary<string, JsonNode>();
        private readonly Dictionary<bool, List<JsonObject>> maintenances = new Dictionary<bool, List<JsonObject>>();

        /// <summary>
        /// Puts the "data" of a static file (a name such as "RechargeTime.json"); null removes it.
        /// </summary>
        public void PutStaticFile(string name, JsonNode data)
        {
            lock (sync)
            {
                if (data == null)
                {
                    staticFiles.Remove(name);
                }
                else
                {
                    staticFiles[name] = data.DeepClone();
                }
            }
        }

        /// <summary>
        /// Whether the file is there, and its data.
        /// </summary>
        public bool TryGetStaticFile(string name, out JsonNode data)
        {
            lock (sync)
            {
                var found = staticFiles.TryGetValue(name, out data);
                data = data?.DeepClone();
                return found;
            }
        }

        /// <summary>
        /// Replaces the maintenance windows of the sandbox or of the online service: each
        /// {RepairTime (service seconds), TimeSpan (minutes), AdvanceTip (minutes), TipMsg}.
        /// </summary>
        public void SetMaintenances(bool sandbox, JsonArray windows)
        {
            lock (sync)
            {
                maintenances[sandbox] = windows.OfType<JsonObject>().Select(m => (JsonObject)m.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// The window that the maintenance file names at the time "now" (service seconds): the one
        /// whose notice (AdvanceTip minutes before RepairTime) or repair (TimeSpan minutes from
        /// RepairTime) is under way, else the next one to come; null when none is left.
        /// </summary>
        public JsonObject CurrentMaintenance(bool sandbox, long now)
        {
            lock (sync)
            {
                if (!maintenances.TryGetValue(sandbox, out var windows))
                {
                    return null;
                }
                var current = windows.Where(m => now >= LongOf(m, "RepairTime") - LongOf(m, "AdvanceTip") * 60 && now <= LongOf(m, "RepairTime") + LongOf(m, "TimeSpan") * 60)
                    .OrderBy(m => LongOf(m, "RepairTime")).FirstOrDefault()
                    ?? windows.Where(m => LongOf(m, "RepairTime") > now).OrderBy(m => LongOf(m, "RepairTime")).FirstOrDefault();
                return (JsonObject)current?.DeepClone();
            }
        }

        private static long LongOf(JsonObject window, string key)
        {
            return AsLong(window[key]) ?? 0;
        }
    }
}
