/*
 * Finds installed Max, Maya and C4D versions in the Windows registry, matches each one to an entry
 * from Plugins\plugin.json, and copies that entry's plugin files into the host's script or plugin
 * folder. GetRenderSoftConfigList fills the shared static RenderSoftList and
 * PluginConfigDictionary. The id-based install and uninstall methods look entries up by the Id
 * assigned during that scan, so a scan must run first. An install writes the plugin files, a
 * version marker named AppName plus "plugin.tt", and the optimizer files. When a write is refused,
 * the files are staged in a temp folder and copied by an elevated xcopy. InstallAllPlugins runs a
 * cleanup pass, rescans, and reinstalls every entry whose status from GetPluginStatus is 0
 * (absent) or 2 (older).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace GARLEZO
{
    /// <summary>
    /// Every member is static, so the scanned list, the loaded plugin configs and the cached
    /// AppName are shared by all callers in the process.
    /// </summary>
    class PluginMgr
    {
        /// <summary>
        /// Type names the subfolder under the AppName folder for Max and C4D, and it is part of the
        /// upgrade-config directory name. Path.Combine throws ArgumentNullException while it is
        /// null, so callers must set it before any install or status check that builds a Max or C4D
        /// path.
        /// </summary>
        public static string Type = null;
        /// <summary>
        /// This list is cleared and refilled by each GetRenderSoftConfigList call. Each entry's Id
        /// is its index at insertion, which is what the id-based InstallPlugin and UninstallPlugin
        /// overloads search for.
        /// </summary>
        static readonly List<RenderSoftConfig> RenderSoftList = new List<RenderSoftConfig>();
        /// <summary>
        /// Deserialized from plugin.json by GetRenderSoftConfigList. GetPluginConfig iterates it,
        /// so it must be loaded before any lookup, including the one InstallPluginForError makes
        /// when PluginFolder is empty.
        /// </summary>
        public static List<PluginConfig> PluginConfigDictionary;
        /// <summary>
        /// A Max registry key is only turned into an entry when it has a value with this name; the
        /// value gives the install folder.
        /// </summary>
        const string installDirKeyName = "Installdir";
        const string produceKeyName = "ProductName";
        /// <summary>
        /// Suffix of the version marker file, which is named AppName followed by this suffix. For
        /// example, an AppName of "abc" gives "abcplugin.tt".
        /// </summary>
        const string plugin_tt = "plugin.tt";
        /// <summary>
        /// Cache behind the AppName property; it is filled on the first read.
        /// </summary>
        static string appname = null;

        /// <summary>
        /// Win32 call that sets one key in one section of an ini file, adding the key or section
        /// when it is absent. WriteMaxConfig uses it.
        /// </summary>
        [DllImport("kernel32")]
        static extern int WritePrivateProfileString(string section, string key, string value, string filePath);


        /// <summary>
        /// exLineNo works as a progress marker: before each risky step it is set to a section
        /// prefix plus a step code. After an exception it therefore holds the last step reached,
        /// followed by the exception text; after a clean run it is empty. The shared list is
        /// returned in both cases, partly filled if the scan stopped early.
        /// </summary>
        public static List<RenderSoftConfig> GetRenderSoftConfigList(ref string exLineNo)
        {
            // head is the marker prefix. It is reassigned to "max ", "maya " and "c4d " as each
            // section starts, so the markers read like "max 4" or "c4d ...".
            string head = "grscl ";
            Console.WriteLine("loading render soft config list");
            RenderSoftList.Clear();
            exLineNo = "";
            try
            {
                string cfgfn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "plugin.json");
                // With no config file, the method returns the list it just cleared, now empty, and
                // PluginConfigDictionary keeps whatever it held before.
                if (!File.Exists(cfgfn))
                {
                    Console.WriteLine("无插件配置文件");
                    return RenderSoftList;
                }
                exLineNo = head + "1";
                using (var sr = new StreamReader(cfgfn))
                {
                    PluginConfigDictionary = JsonConvert.DeserializeObject<List<PluginConfig>>(sr.ReadToEnd());
                }
                exLineNo = head + "2";
                var RegistryArr = new List<RegistryView>();
                // On a 64-bit OS both registry views are scanned. A program registered in both
                // views therefore produces two entries with different Ids.
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryArr.Add(RegistryView.Registry64);
                    RegistryArr.Add(RegistryView.Registry32);
                }
                else
                    RegistryArr.Add(RegistryView.Registry32);
                Console.WriteLine("registry count = " + RegistryArr.Count);
                foreach (var registry in RegistryArr)
                {
                    // OpenSubKey returns null when the key is absent. In that case the Max and
                    // Maya sections are skipped, but the C4D section below still runs for this
                    // view.
                    var autodeskKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registry).OpenSubKey("SOFTWARE\\Autodesk");
                    //3dsmax
                    if (autodeskKey != null)
                    {
                        exLineNo = head = "max ";
                        var meKey = autodeskKey.OpenSubKey("3dsmax");
                        if (meKey != null)
                        {
                            foreach (string keyName in meKey.GetSubKeyNames())
                            {
                                exLineNo = head + "4";
                                int keyVer;
                                // The version number is taken from the first two characters of the
                                // subkey name. For example, "21.0" gives 21, while "9.0" gives
                                // "9.", which fails to parse and is skipped. A one-character name
                                // makes Substring throw, and the outer catch then ends the whole
                                // scan.
                                if (int.TryParse(keyName.Substring(0, 2), out keyVer))
                                {
                                    exLineNo = head + "5";
                                    // GetPluginConfig overwrites exLineNo with its own "gpc"
                                    // markers while it searches.
                                    var pluginConfig = GetPluginConfig(keyVer, RenderSoftType.Max, ref exLineNo);
                                    if (pluginConfig != null)
                                    {
                                        exLineNo = head + "8";
                                        // For versions 14 and below, the install data is read one
                                        // level deeper: each child of the version key goes to
                                        // GetMaxPlugin. For higher versions, the version key
                                        // itself is passed.
                                        if (keyVer <= 14)
                                        {
                                            var secondKey = meKey.OpenSubKey(keyName);
                                            exLineNo = head + "81";
                                            foreach (string secondKeyName in secondKey.GetSubKeyNames())
                                            {
                                                exLineNo = head + "811";
                                                var config = GetMaxPlugin(secondKey, secondKeyName, pluginConfig);
                                                exLineNo = head + "812";
                                                if (config != null)
                                                {
                                                    exLineNo = head + "8121";
                                                    // Id is set to the current count, which is the index
                                                    // the entry is about to occupy, so Ids run 0, 1, 2
                                                    // in discovery order.
                                                    config.Id = RenderSoftList.Count;
                                                    // GetMaxPlugin leaves Id and Version unset, so they
                                                    // are filled here. SoftVersion stays at its default
                                                    // for Max entries; that is harmless because
                                                    // PluginFolder is already set and
                                                    // InstallPluginForError only reads SoftVersion when
                                                    // PluginFolder is empty.
                                                    config.Version = pluginConfig.version;
                                                    RenderSoftList.Add(config);
                                                    exLineNo = head + "8122";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            exLineNo = head + "82";
                                            var config = GetMaxPlugin(meKey, keyName, pluginConfig);
                                            exLineNo = head + "83";
                                            if (config != null)
                                            {
                                                config.Id = RenderSoftList.Count;
                                                exLineNo = head + "831";
                                                config.Version = pluginConfig.version;
                                                exLineNo = head + "832";

                                                RenderSoftList.Add(config);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //maya
                        exLineNo = head = "maya ";
                        // A Maya subkey is only used when its whole name parses as an int, such as
                        // "2022", and it has a Setup\InstallPath child key.
                        var mayaKey = autodeskKey.OpenSubKey("maya");
                        if (mayaKey != null)
                        {
                            exLineNo = head + "1";
                            Console.WriteLine(mayaKey.GetSubKeyNames());
                            foreach (string keyName in mayaKey.GetSubKeyNames())
                            {
                                exLineNo = head + "2";
                                var secondKey = mayaKey.OpenSubKey(keyName + "\\Setup\\InstallPath");
                                if (secondKey != null)
                                {
                                    exLineNo = head + "3";
                                    Console.WriteLine(keyName);
                                    int mayaVer;
                                    if (int.TryParse(keyName, out mayaVer))
                                    {
                                        exLineNo = head + "4";
                                        var pluginConfig = GetPluginConfig(mayaVer, RenderSoftType.Maya, ref exLineNo);
                                        if (pluginConfig != null)
                                        {
                                            exLineNo = head + "5";

                                            // A missing install-location value, or a folder that
                                            // does not exist, skips this version without adding an
                                            // entry.
                                            var path = secondKey.GetValue("MAYA_INSTALL_LOCATION") as string;
                                            exLineNo = head + "6";

                                            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                                            {
                                                Console.WriteLine(path);
                                                var config = new RenderSoftConfig
                                                {
                                                    Id = RenderSoftList.Count,
                                                    Version = pluginConfig.version,
                                                    Name = "Maya" + (keyName),
                                                    Path = path,
                                                    SoftType = RenderSoftType.Maya,
                                                    PluginFolder = pluginConfig.folder,
                                                    SoftVersion = mayaVer,
                                                    Status = GetPluginStatus(pluginConfig, path)
                                                };
                                                exLineNo = head + "7";
                                                RenderSoftList.Add(config);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //c4d
                    exLineNo = head = "c4d ";
                    // C4D is found through the uninstall list of the same registry view. This runs
                    // whether or not the vendor key above existed.
                    var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registry);
                    var uninstall64 = localMachine64.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                    if (uninstall64 != null)
                    {
                        Console.WriteLine("open uninstall");
                        foreach (string item in uninstall64.GetSubKeyNames())
                        {
                            // ToUpper makes this prefix test case-insensitive.
                            if (item.ToUpper().StartsWith("MAXON"))
                            {
                                Console.WriteLine("c4d: " + item);
                                var pluginKey64 = uninstall64.OpenSubKey(item);
                                if (pluginKey64 != null)
                                {
                                    string displayVersion = pluginKey64.GetValue("DisplayVersion") as string;
                                    if (!string.IsNullOrEmpty(displayVersion))
                                    {
                                        Console.WriteLine("version: " + displayVersion);
                                        // Leading non-digits are stripped, so "R21.115" becomes
                                        // "21.115". If every character is a non-digit, the string
                                        // becomes empty and the loop stops.
                                        while (displayVersion[0] < '0' || displayVersion[0] > '9')
                                        {
                                            displayVersion = displayVersion.Substring(1);
                                            if (displayVersion.Length == 0)
                                                break;
                                        }
                                        // Only the part before the first dot is kept: "21.115"
                                        // gives "21", and a value with no dot is used whole. An
                                        // empty string fails the parse below and is skipped.
                                        int index = displayVersion.IndexOf('.');
                                        if (index == -1)
                                            index = displayVersion.Length;

                                        int verno;
                                        if (int.TryParse(displayVersion.Substring(0, index), out verno))
                                        {
                                            Console.WriteLine("verno: " + verno);
                                            var pluginConfig = GetPluginConfig(verno, RenderSoftType.C4D, ref exLineNo);
                                            if (pluginConfig != null)
                                            {
                                                var softpath = pluginKey64.GetValue("InstallLocation") as string;
                                                if (!string.IsNullOrEmpty(softpath) && Directory.Exists(softpath))
                                                {
                                                    var config = new RenderSoftConfig
                                                    {
                                                        Id = RenderSoftList.Count,
                                                        Version = pluginConfig.version,
                                                        Name = "C4D" + verno,
                                                        Path = softpath,
                                                        SoftType = RenderSoftType.C4D,
                                                        PluginFolder = pluginConfig.folder,
                                                        SoftVersion = verno,
                                                        Status = GetPluginStatus(pluginConfig, softpath)
                                                    };
                                                    RenderSoftList.Add(config);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the uninstall key cannot be opened in this registry view;
                        // scanning moves on to the next view.
                        Console.WriteLine("请出错");
                    }
                }
                // Reaching this line means no step failed, so the progress marker is cleared.
                exLineNo = "";
            }
            catch (Exception ex)
            {
                // The marker keeps the last step reached, then a newline, then the full exception
                // text, for the caller to log.
                exLineNo = exLineNo + "\n" + ex.ToString(); Console.WriteLine(ex.ToString());
            }
            return RenderSoftList;
        }
        /// <summary>
        /// Returns the first entry of the given soft type whose rule matches ver, or null when none
        /// matches. "=" accepts any version in maxversions, while the comparison rules need exactly
        /// one listed version. For example, an entry with "&gt;=" and [2020] matches ver 2022.
        /// PluginConfigDictionary must already be loaded, because a null list throws here.
        /// </summary>
        static PluginConfig GetPluginConfig(int ver, RenderSoftType softType, ref string exLineNo)
        {
            PluginConfig config = null;
            foreach (PluginConfig item in PluginConfigDictionary)
            {
                if (item.soft_type == softType)
                {
                    exLineNo = "gpc " + 6;
                    switch (item.type)
                    {
                        case "=":
                            exLineNo = "gpc " + 61;
                            // This break only leaves the inner loop. The check after the switch
                            // stops the outer search.
                            foreach (int ver0 in item.maxversions)
                            {
                                if (ver == ver0)
                                {
                                    config = item;
                                    break;
                                }
                            }

                            exLineNo = "gpc " + 62;
                            break;
                        case ">":
                            exLineNo = "gpc " + 63;
                            // For example, maxversions [20] with ver 21 matches. A list with two
                            // values never matches a comparison rule.
                            if (item.maxversions.Count == 1 && ver > item.maxversions.First())
                            {
                                config = item;
                            }
                            exLineNo = "gpc " + 64;
                            break;
                        case ">=":
                            exLineNo = "gpc " + 65;
                            if (item.maxversions.Count == 1 && ver >= item.maxversions.First())
                            {
                                config = item;
                            }
                            exLineNo = "gpc " + 66;
                            break;
                        case "<":
                            exLineNo = "gpc " + 67;
                            if (item.maxversions.Count == 1 && ver < item.maxversions.First())
                            {
                                config = item;
                            }
                            exLineNo = "gpc " + 68;
                            break;
                        case "<=":
                            exLineNo = "gpc " + 69;
                            if (item.maxversions.Count == 1 && ver <= item.maxversions.First())
                            {
                                config = item;
                            }
                            exLineNo = "gpc " + 60;
                            break;
                        case "<x<":
                            exLineNo = "gpc " + 70;
                            break;
                    }
                    // Stopping at the first match means entries earlier in plugin.json take
                    // precedence over later ones.
                    if (config != null)
                    {
                        break;
                    }
                }
            }
            return config;
        }
        /// <summary>
        /// The ids refer to RenderSoftList from the most recent scan; ids not found there are
        /// skipped silently. A failed install does not stop the others, but it makes the result
        /// false.
        /// </summary>
        public static bool InstallPlugin(List<int> installArr)
        {
            bool allOk = true;
            try
            {
                foreach (int id in installArr)
                {
                    var config = RenderSoftList.Find(m => m.Id == id);
                    if (config != null)
                    {
                        if (!InstallPlugin(config))
                        {
                            allOk = false;
                        }
                    }
                }
                // Runs once after the loop, even when no Max entry was installed. WritePluginFile
                // also calls it for each Max install.
                WriteMaxConfig();
            }
            catch (Exception x)
            {
                Console.WriteLine("异常" + x.ToString());
                return false;
            }
            return allOk;
        }

        /// <summary>
        /// Checks the 3dsmax.ini under local app data for every listed year and for both language
        /// folders, and sets three keys to "1" in each file that exists. Files that are missing are
        /// skipped, and rewriting the same values leaves existing files unchanged, so repeated
        /// calls are harmless.
        /// </summary>
        private static void WriteMaxConfig()
        {
            var vers = new string[] { "2012", "2013", "2014", "2015", "2016", "2017", "2018", "2019", "2020", "2021", "2022", "2023", "2024" };
            var langs = new string[] { "ENU", "CHS" };
            foreach (var ver in vers)
            {
                foreach (var lang in langs)
                {
                    var iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "3dsMax", ver + " - 64bit", lang, "3dsmax.ini");
                    if (File.Exists(iniPath))
                    {
                        WritePrivateProfileString("MAXScript", "LoadStartupScripts", "1", iniPath);
                        WritePrivateProfileString("File Language Options", "LegacyFilesCanBeStoredUsingUTF8", "1", iniPath);
                        WritePrivateProfileString("Performance", "SaveFileProperties", "1", iniPath);
                    }
                }
            }
        }

        /// <summary>
        /// Same as InstallPluginForError, with the error text discarded.
        /// </summary>
        public static bool InstallPlugin(RenderSoftConfig config)
        {
            string error = string.Empty;
            return InstallPluginForError(config, ref error);
        }
        /// <summary>
        /// Any exception, including one rethrown from the inner blocks, turns into false with its
        /// text stored in error. Plugin files go into dir\Type for Max and C4D, but straight into
        /// bin\plug-ins for Maya; the optimizer files then go into dir\Optimizers.
        /// </summary>
        public static bool InstallPluginForError(RenderSoftConfig config, ref string error)
        {
            try
            {
                // An empty PluginFolder is looked up again from SoftVersion and SoftType. A miss
                // returns null, the dereference throws, and the method returns false.
                if (string.IsNullOrEmpty(config.PluginFolder))
                {
                    string lineno = "";
                    var pluginconfig = GetPluginConfig(config.SoftVersion, config.SoftType, ref lineno);
                    config.PluginFolder = pluginconfig.folder;
                    config.Version = pluginconfig.version;
                }
                // hasType is false here so the base folder is returned; Type is added next for
                // every type except Maya. For Maya, Optimizers therefore ends up inside
                // bin\plug-ins.
                var dir = GetScriptInstallDir(config.Path, config.SoftType, false);
                var destPath = dir;
                if (config.SoftType != RenderSoftType.Maya)
                {
                    destPath = Path.Combine(dir, Type);
                }
                try
                {
                    WritePluginFile(destPath, config);
                }
                catch (UnauthorizedAccessException)
                {
                    // On access denied, the files are written to a temp folder and copied by an
                    // elevated process. The method carries on without waiting for that copy to
                    // finish.
                    WriteRunasTemp(destPath, config, WritePluginFile);
                }
                catch (Exception)
                {
                    // Any other failure is passed to the outer catch, which returns false with the
                    // error text.
                    throw;
                }
                // For Max and C4D this sits beside the Type folder, for example
                // <install>\Scripts\Startup\<AppName>\Optimizers.
                var destOptimizerPath = Path.Combine(dir, "Optimizers");
                Console.WriteLine(destOptimizerPath);
                try
                {
                    WriteOptimizerFile(destOptimizerPath, config);
                }
                catch (UnauthorizedAccessException)
                {
                    WriteRunasTemp(destOptimizerPath, config, WriteOptimizerFile);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            catch (Exception x)
            {
                error = x.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The callback writes into a fresh temp folder with a unique GUID suffix. xcopy then
        /// copies that folder's files to copyPath, started with the "runas" verb so Windows asks to
        /// run it elevated. The trailing backslash tells xcopy that the destination is a directory.
        /// </summary>
        private static void WriteRunasTemp(string copyPath, RenderSoftConfig config, Action<string, RenderSoftConfig> callback)
        {
            var destPath = Path.Combine(Path.GetTempPath(), "PluginTemp" + Guid.NewGuid());
            callback(destPath, config);
            var process = new System.Diagnostics.Process();
            process.StartInfo.Verb = "runas";
            process.StartInfo.FileName = "xcopy.exe";
            process.StartInfo.Arguments = "\"" + destPath + "\" \"" + (copyPath + "\\") + "\"";
            process.Start();
        }

        private static void WriteOptimizerFile(string destPath, RenderSoftConfig config)
        {
            // Copies the top-level files of the "optimizer" folder beside the executable,
            // overwriting existing copies. If that folder is missing, nothing is copied and the
            // destination is not created.
            string soucePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "optimizer");
            if (Directory.Exists(soucePath))
            {
                Directory.CreateDirectory(destPath);
                foreach (var fn in Directory.GetFiles(soucePath))
                {
                    File.Copy(fn, Path.Combine(destPath, Path.GetFileName(fn)), true);
                }
            }
        }

        private static void WritePluginFile(string destPath, RenderSoftConfig config)
        {
            // Copies every top-level file of Plugins\<PluginFolder> into destPath, overwriting
            // existing copies. It then writes the version marker, adds menu.ms for Max, appends
            // the autoload line to Maya prefs, and updates the Max ini files.
            Console.WriteLine("正在安装" + destPath);
            Directory.CreateDirectory(destPath);
            string destTXTPath = Path.Combine(destPath, AppName + plugin_tt);
            var pyScriptName = string.Empty;
            // A missing source folder throws DirectoryNotFoundException. That is not an access
            // error, so it skips the elevated fallback and ends the install as false.
            foreach (var fn in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", config.PluginFolder)))
            {
                // With several .py files, the last one enumerated sets pyScriptName; with none,
                // the name stays empty.
                string fileName = Path.GetFileName(fn);
                // Maya's autoload line below is built from the .py script's name.
                if (fn.EndsWith(".py", StringComparison.OrdinalIgnoreCase))
                    pyScriptName = Path.GetFileNameWithoutExtension(fn);
                var dstfn = Path.Combine(destPath, fileName);
                if (dstfn != null)
                {
                    File.Copy(fn, dstfn, true);
                }
            }
            if (config.SoftType == RenderSoftType.Max)
            {
                var menu = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "menu.ms");
                if (File.Exists(menu))
                {
                    // For Max, destPath is ...\<AppName>\<Type>, so menu.ms lands one level up, in
                    // ...\Scripts\Startup\<AppName>.
                    File.Copy(menu, Path.Combine(Path.GetDirectoryName(destPath), "menu.ms"), true);
                }
            }
            // The marker's first line holds the version. GetPluginStatus parses it as a double
            // from the same folder, because its default hasType also appends Type.
            using (var sw = new StreamWriter(destTXTPath))
            {
                sw.WriteLine(config.Version);
            }

            // 安装参数文件
            if (config.SoftType == RenderSoftType.Maya)
            {
                // Personal resolves to the Documents folder. Six candidate prefs files are tried,
                // for example Maya\2022-x64\en_us\prefs\pluginPrefs.mel and
                // Maya\2022\prefs\pluginPrefs.mel, and only those that exist are changed.
                var pluginPrefsFilePAth = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Maya");
                var archs = new string[] { "", "-x64" };
                var lcs = new string[] { "zh_cn", "en_us", "" };
                foreach (var arch in archs)
                {
                    foreach (var lc in lcs)
                    {
                        string prepath = null;
                        if (lc == string.Empty)
                        {
                            prepath = Path.Combine(pluginPrefsFilePAth, config.SoftVersion.ToString() + arch, "prefs", "pluginPrefs.mel");
                        }
                        else
                        {
                            prepath = Path.Combine(pluginPrefsFilePAth, config.SoftVersion.ToString() + arch, lc, "prefs", "pluginPrefs.mel");
                        }
                        if (File.Exists(prepath))
                        {
                            // For a script named "foo", this builds a deferred autoLoadPlugin call
                            // that names "foo.py" and "foo", written with MEL quote escaping.
                            var context = "evalDeferred(\"autoLoadPlugin(\\\"\\\", \\\"" + pyScriptName + ".py\\\", \\\"" + pyScriptName + "\\\")\");";
                            // The Contains check keeps repeated installs from appending the same
                            // line twice.
                            if (!File.ReadAllText(prepath).Contains(context))
                            {
                                File.AppendAllLines(prepath, new List<string> { context });
                            }
                        }
                    }
                }

            }
            // Updates the Max ini files for each Max install, in addition to the call made after a
            // batch install.
            if (config.SoftType == RenderSoftType.Max)
                WriteMaxConfig();
        }

        /// <summary>
        /// A null list rescans and uninstalls every detected entry. Otherwise the ids are matched
        /// against the current list and unknown ids are ignored. The first exception stops the
        /// remaining work and returns false.
        /// </summary>
        public static bool UninstallPlugin(List<int> uninstallArr)
        {
            try
            {
                if (uninstallArr == null)
                {
                    string line = "";
                    // The rescan clears RenderSoftList and assigns new Ids, so ids taken from an
                    // earlier scan may no longer point to the same entries.
                    var renderSoftConfigList = GetRenderSoftConfigList(ref line);
                    foreach (var config in renderSoftConfigList)
                    {
                        Uninstall(config);
                    }
                }
                if (uninstallArr != null)
                {
                    foreach (int id in uninstallArr)
                    {
                        var config = RenderSoftList.Find(m => m.Id == id);
                        if (config != null)
                        {
                            Uninstall(config);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static void Uninstall(RenderSoftConfig config)
        {
            // hasType defaults to true, so for Max and C4D this targets the Type subfolder. For Max and
            // C4D every file in the directory is deleted, including files that did not come from
            // this installer.
            var dir = GetScriptInstallDir(config.Path, config.SoftType);
            // For Maya, only files whose names match the plugin source folder are deleted, so
            // other files in bin\plug-ins stay. File.Delete does not throw for a file that is
            // already gone.
            List<string> list = null;
            switch (config.SoftType)
            {
                case RenderSoftType.Max:
                    list = Directory.Exists(dir) ? Directory.GetFiles(dir).ToList() : new List<string>();
                    break;
                case RenderSoftType.Maya:
                    var fileList = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", config.PluginFolder));
                    list = new List<string>();
                    foreach (var file in fileList)
                    {
                        list.Add(Path.Combine(dir, Path.GetFileName(file)));
                    }
                    break;
                case RenderSoftType.C4D:
                    list = Directory.Exists(dir) ? Directory.GetFiles(dir).ToList() : new List<string>();
                    break;
            }
            foreach (string f in list)
            {
                File.Delete(f);
            }
            // The Directory.Exists check is needed because File.Delete throws
            // DirectoryNotFoundException when the folder is missing. For Max and C4D the marker
            // was already removed by the sweep above; for Maya this is the step that removes it.
            if (Directory.Exists(dir))
                File.Delete(Path.Combine(dir, AppName + plugin_tt));
        }
        /// <summary>
        /// Returns 0 when no marker exists or its first line does not parse, 1 when the recorded
        /// version is at least the configured one, and 2 when it is older. For example, a marker of
        /// 1.2 against a config version of 1.5 gives 2.
        /// </summary>
        private static int GetPluginStatus(PluginConfig config, string softPath)
        {
            var path = GetScriptInstallDir(softPath, config.soft_type);
            var destTXTPath = Path.Combine(path, AppName + plugin_tt);
            if (config == null)
                return -1;
            if (Directory.Exists(path) && File.Exists(destTXTPath))
            {
                using (var sr = new StreamReader(destTXTPath))
                {
                    var verno = sr.ReadLine();
                    double dver;
                    if (double.TryParse(verno, out dver))
                    {
                        if (dver >= config.version)
                        {
                            return 1;
                        }
                        else
                            return 2;
                    }
                    else
                        return 0;
                }
            }
            return 0;
        }
        private static RenderSoftConfig GetMaxPlugin(RegistryKey meKey, string item, PluginConfig config)
        {
            // Only keys that carry the install-dir value become entries, with the name taken from
            // the product-name value. The caller fills in Id and Version.
            var pluginKey = meKey.OpenSubKey(item);
            if (pluginKey.GetValueNames().Contains(installDirKeyName))
            {
                var path = pluginKey.GetValue(installDirKeyName) as string;
                var name = pluginKey.GetValue(produceKeyName) as string;
                return new RenderSoftConfig
                {
                    Name = name,
                    Path = path,
                    SoftType = config.soft_type,
                    PluginFolder = config.folder,
                    Status = GetPluginStatus(config, path)
                };
            }
            return null;
        }




        // 清理之前安装的插件
        private static void CleanupBeforeInstall()
        {
            try
            {
                // 清理upgrade配置文件
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // String concatenation treats a null Type as empty, giving a folder named
                // "GARLEZO.Client." under local app data.
                string upgradeConfigDir = Path.Combine(appDataPath, "GARLEZO.Client." + Type);
                string upgradeConfigPath = Path.Combine(upgradeConfigDir, "plugin_upgrade.conf");

                // 删除升级配置文件
                if (File.Exists(upgradeConfigPath))
                {
                    try
                    {
                        // A failed delete is only logged, and the plugin cleanup still runs
                        // afterwards.
                        File.Delete(upgradeConfigPath);
                        Console.WriteLine($"已清理配置文件: {upgradeConfigPath}");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"清理配置文件失败: {ex.Message}");
                    }
                }

                // 清理DCC软件上的插件
                CleanupAllRenderSoftPlugins();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"清理操作异常: {ex.Message}");
            }
        }

        // 清理所有已安装插件
        private static void CleanupAllRenderSoftPlugins()
        {
            try
            {
                // Both registry views are checked on a 64-bit OS, matching the scan. This pass
                // only clears Max plugins; Maya and C4D files are left in place.
                var registryViews = new List<RegistryView>();
                if (Environment.Is64BitOperatingSystem)
                {
                    registryViews.Add(RegistryView.Registry64);
                    registryViews.Add(RegistryView.Registry32);
                }
                else
                {
                    registryViews.Add(RegistryView.Registry32);
                }

                foreach (var registry in registryViews)
                {
                    // 清理3ds Max插件
                    CleanupMaxPlugins(registry);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"扫描3ds Max失败: {ex.Message}");
            }
        }

        // 清理3ds Max插件
        private static void CleanupMaxPlugins(RegistryView registry)
        {
            try
            {
                var autodeskKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registry).OpenSubKey("SOFTWARE\\Autodesk");
                if (autodeskKey == null) return;

                var meKey = autodeskKey.OpenSubKey("3dsmax");
                if (meKey == null) return;

                foreach (string keyName in meKey.GetSubKeyNames())
                {
                    try
                    {
                        int keyVer;
                        // Math.Min lets a one-character name be parsed as a single digit, for
                        // example "9" becomes 9.
                        if (!int.TryParse(keyName.Substring(0, Math.Min(2, keyName.Length)), out keyVer))
                            continue;

                        // Applies the same version-14 split as the scan, so the same registry keys
                        // are visited.
                        if (keyVer <= 14)
                        {
                            var secondKey = meKey.OpenSubKey(keyName);
                            if (secondKey == null) continue;

                            foreach (string secondKeyName in secondKey.GetSubKeyNames())
                            {
                                CleanupMaxPluginByRegistryKey(secondKey, secondKeyName);
                            }
                        }
                        else
                        {
                            CleanupMaxPluginByRegistryKey(meKey, keyName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"清理 3ds Max {keyName} 失败: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"清理 3ds Max 插件失败: {ex.Message}");
            }
        }

        // 通过注册表键清理3ds Max插件
        private static void CleanupMaxPluginByRegistryKey(RegistryKey parentKey, string keyName)
        {
            try
            {
                // A key without the install-dir value, or whose folder no longer exists, is
                // skipped without an error.
                var pluginKey = parentKey.OpenSubKey(keyName);
                if (pluginKey == null) return;

                if (!pluginKey.GetValueNames().Contains(installDirKeyName))
                    return;

                var installDir = pluginKey.GetValue(installDirKeyName) as string;
                if (string.IsNullOrEmpty(installDir) || !Directory.Exists(installDir))
                    return;

                // 3ds Max插件安装路径
                string scriptsPath = Path.Combine(installDir, "Scripts", "Startup", AppName);
                if (Directory.Exists(scriptsPath))
                {
                    try
                    {
                        // Deletes the whole AppName folder recursively, which removes every Type
                        // subfolder and menu.ms together.
                        Directory.Delete(scriptsPath, true);
                        Console.WriteLine($"已清理 3ds Max 插件目录: {scriptsPath}");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // 尝试删除目录内的子目录
                        CleanupMaxPluginFiles(scriptsPath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"清理失败 {scriptsPath}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"处理注册表键 {keyName} 失败: {ex.Message}");
            }
        }

        // 清理指定软件的插件
        private static void CleanupRenderSoftPlugin(RenderSoftConfig config)
        {
            // hasType is false, so for Max and C4D the whole AppName folder is removed. For Maya
            // this is bin\plug-ins, where only files matching the source folder are deleted. An
            // unknown type returns null and nothing happens.
            string pluginDir = GetScriptInstallDir(config.Path, config.SoftType, false);
            if (string.IsNullOrEmpty(pluginDir))
                return;

            switch (config.SoftType)
            {
                case RenderSoftType.Max:
                    if (Directory.Exists(pluginDir))
                    {
                        try
                        {
                            Directory.Delete(pluginDir, true);
                            Console.WriteLine($"已清理 3ds Max 插件目录: {pluginDir}");
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // 尝试删除目录内的子目录
                            CleanupMaxPluginFiles(pluginDir);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"清理 3ds Max 插件目录失败: {ex.Message}");
                        }
                    }
                    else
                    {
                        Console.WriteLine($"3ds Max 插件目录不存在: {pluginDir}");
                    }
                    break;

                case RenderSoftType.Maya:
                    if (Directory.Exists(pluginDir))
                    {
                        CleanupMayaPluginFiles(pluginDir, config);
                    }
                    else
                    {
                        Console.WriteLine($"Maya 插件目录不存在: {pluginDir}");
                    }
                    break;

                case RenderSoftType.C4D:
                    if (Directory.Exists(pluginDir))
                    {
                        try
                        {
                            Directory.Delete(pluginDir, true);
                            Console.WriteLine($"已清理 C4D 插件目录: {pluginDir}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"清理 C4D 插件目录失败: {ex.Message}");
                        }
                    }
                    else
                    {
                        Console.WriteLine($"C4D 插件目录不存在: {pluginDir}");
                    }
                    break;
            }
        }

        // 清理3ds Max插件文件（支持子目录）
        private static void CleanupMaxPluginFiles(string baseDir)
        {
            try
            {
                // 删除基础目录中的子目录
                var subDirs = Directory.GetDirectories(baseDir);
                foreach (var subDir in subDirs)
                {
                    try
                    {
                        Directory.Delete(subDir, true);
                        Console.WriteLine($"已清理子目录: {subDir}");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"清理子目录失败 {subDir}: {ex.Message}");
                    }
                }

                // 删除基础目录中的文件
                var files = Directory.GetFiles(baseDir);
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                        Console.WriteLine($"已删除文件: {file}");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"删除文件失败 {file}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"清理 Max 插件文件失败: {ex.Message}");
            }
        }

        // 清理Maya插件文件
        private static void CleanupMayaPluginFiles(string pluginDir, RenderSoftConfig config)
        {
            try
            {
                // With no PluginFolder or no source folder there are no names to match, so nothing
                // is deleted, including the marker file.
                if (string.IsNullOrEmpty(config.PluginFolder))
                    return;

                var sourcePluginDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", config.PluginFolder);
                if (!Directory.Exists(sourcePluginDir))
                    return;

                // 删除插件文件
                foreach (var file in Directory.GetFiles(sourcePluginDir))
                {
                    string fileName = Path.GetFileName(file);
                    string targetFile = Path.Combine(pluginDir, fileName);
                    if (File.Exists(targetFile))
                    {
                        try
                        {
                            File.Delete(targetFile);
                            Console.WriteLine($"已删除 Maya 插件文件: {targetFile}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"删除 Maya 插件文件失败 {targetFile}: {ex.Message}");
                        }
                    }
                }

                // 删除插件状态文件
                string statusFilePath = Path.Combine(pluginDir, AppName + plugin_tt);
                if (File.Exists(statusFilePath))
                {
                    try
                    {
                        File.Delete(statusFilePath);
                        Console.WriteLine($"已删除 Maya 配置文件: {statusFilePath}");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"删除 Maya 配置文件失败: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"清理 Maya 插件文件失败: {ex.Message}");
            }
        }

        // 主清理方法：清理所有插件
        public static void CleanupAllPlugins()
        {
            // Deletes the upgrade config and all Max plugin folders found through the registry.
            CleanupBeforeInstall();
            Console.WriteLine("插件清理完成");
        }


        /// <summary>
        /// The cleanup removes Max marker files, so Max entries come back with status 0 and are
        /// reinstalled. Maya and C4D keep their markers and are only reinstalled when they are
        /// missing or older.
        /// </summary>
        public static void InstallAllPlugins()
        {
            // 清理之前安装的插件，避免版本冲突
            CleanupBeforeInstall();

            var list = new List<int>();
            string lineno = "";
            var configList = GetRenderSoftConfigList(ref lineno);
            // Logs the scan's progress marker, which is empty after a clean scan, followed by the
            // found list as JSON.
            Console.WriteLine("exLineNo: " + lineno + JsonConvert.SerializeObject(configList));
            foreach (var config in configList)
            {
                // Status 1 means the installed version is already current, so it is skipped. For
                // example, a C4D marker equal to the configured version is left alone.
                if (config.Status == 0 || config.Status == 2)
                {
                    list.Add(config.Id);
                    Console.WriteLine(config.Id);
                }
            }
            Console.WriteLine("ids:");
            InstallPlugin(list);
        }

        static string AppName
        {
            get
            {
                // Takes the entry assembly's file name, keeps the part before the first dot in
                // lower case, and maps it through the table; for example, "KX.Client.exe" looks up
                // "kx". An unknown prefix throws KeyNotFoundException, and a name with no dot
                // makes Substring throw.
                if (appname == null)
                {
                    var dic = new Dictionary<string, string>();
                    dic["kx"] = "quavera";
                    dic["ysx"] = "seltelor";
                    dic["ym"] = "tortetro";
                    appname = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                    appname = dic[appname.Substring(0, appname.IndexOf(".")).ToLower()];
                }
                return appname;
            }
        }

        /// <summary>
        /// Returns null for an unknown soft type. hasType adds the Type subfolder for Max and C4D.
        /// </summary>
        static string GetScriptInstallDir(string path, RenderSoftType soft_type, bool hasType = true)
        {
            switch (soft_type)
            {
                case RenderSoftType.Max:
                    // For example, path D:\Soft with hasType gives
                    // D:\Soft\Scripts\Startup\<AppName>\<Type>.
                    var dir = Path.Combine(path, @"Scripts\Startup", AppName);
                    if (hasType)
                        return Path.Combine(dir, Type);
                    return dir;
                case RenderSoftType.Maya:
                    // Maya ignores hasType and AppName, so every Maya plugin shares the same
                    // bin\plug-ins folder.
                    return Path.Combine(path, @"bin\plug-ins");
                case RenderSoftType.C4D:
                    var c4dDir = Path.Combine(path, @"plugins", AppName);
                    return hasType ? Path.Combine(c4dDir, Type) : c4dDir;
            }
            return null;
        }
    }
}
