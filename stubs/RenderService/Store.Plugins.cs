// Stand-in for the rendering service (not the real service): the plugin packages (zip files) that
// the plugin installer downloads from the address a plugin version names, as a /stub/ route puts
// them; kept in memory.
namespace RenderService
{
    public partial class Store
    {
        private readonly Dictionary<string, byte[]> pluginFiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// Puts a plugin file under its name (as in "/plugins/{name}").
        /// </summary>
        public void PutPluginFile(string name, byte[] content)
        {
            lock (sync)
            {
                pluginFiles[name] = content;
            }
        }

        /// <summary>
        /// The content of a plugin file, or null when there is none of that name.
        /// </summary>
        public byte[] GetPluginFile(string name)
        {
            lock (sync)
            {
                return pluginFiles.TryGetValue(name, out var content) ? content : null;
            }
        }
    }
}
