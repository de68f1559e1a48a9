using GARLEZO.Basic.Services.App;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace GARLEZO.Basic.Services.Extends
{
    /// <summary>
    /// The running application as the IApp shell.
    /// </summary>
    public static class IAppEx
    {
        public static IApp GetIApp(this Application app)
        {
            return app as IApp;
        }

        /// <summary>
        /// Version of the application's own assembly.
        /// </summary>
        public static Version GetLocalVersion(this Application app)
        {
            return app.GetType().Assembly.GetName().Version;
        }

        /// <summary>
        /// The version as the settings and about pages show it.
        /// </summary>
        public static string GetShowVersion(this Application app)
        {
            return "V" + app.GetLocalVersion();
        }

        /// <summary>
        /// The lowest plugin version among those shipped in Plugins\plugin.json, which the plugins
        /// read from plugin.ini ("min-version"); empty when none is shipped.
        /// </summary>
        public static string GetKxPluginVersion(this Application app)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "plugin.json");
            if (!File.Exists(file))
            {
                return "";
            }
            var versions = JArray.Parse(File.ReadAllText(file)).Select(m => (double?)m["version"]).Where(m => m != null).ToList();
            return versions.Count == 0 ? "" : versions.Min().ToString();
        }

        /// <summary>
        /// The named mutex that marks this client as running, taken when it starts.
        /// </summary>
        public static Mutex SingletonMutex { get; set; }

        /// <summary>
        /// Gives up the running mark, so that an installer or a new instance may start.
        /// </summary>
        public static void ExitSingleton(this Application app)
        {
            SingletonMutex?.Dispose();
            SingletonMutex = null;
        }

        /// <summary>
        /// Ends the client: the tray icon and windows close with it.
        /// </summary>
        public static void ShutdownApp(this Application app)
        {
            app.ExitSingleton();
            app.Shutdown();
        }

        /// <summary>
        /// Starts the client again and ends this instance.
        /// </summary>
        public static void RestartApp(this Application app)
        {
            app.ExitSingleton();
            Process.Start(Assembly.GetEntryAssembly().Location);
            app.Shutdown();
        }

        /// <summary>
        /// Packs today's logs into a ".klogpkg" file in the temporary folder
        /// (IApp.PacketLogs) and returns its path.
        /// </summary>
        public static string PacketLogs()
        {
            var file = Path.Combine(Path.GetTempPath(), Assembly.GetEntryAssembly().GetName().Name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".klogpkg");
            var config = SolreRa.Shared.Recorder.LogConfigModel.Default;
            SolreRa.Shared.Recorder.LoggerPacket.Packet(config.LogPath, config.LogName, 1, file);
            return file;
        }
    }
}
