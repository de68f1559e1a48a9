/*
 * Finds installed 3ds Max, Maya and Cinema 4D copies in the Windows registry, matches each one to
 * an entry in Plugins\plugin.json, and installs, removes or reports the plugin files for it.
 * GetRenderSoftConfigList has to run first, because it loads PluginConfigDictionary and rebuilds
 * the shared RenderSoftList; the id-based install and uninstall methods look entries up in that
 * list by Id. Installing copies the files from the application's plugins subfolder into the
 * directory that GetScriptInstallDir gives. It also writes a one-line version marker named AppName
 * + "plugin.tt", which GetPluginStatus later compares against the configured version. While
 * discovery runs it keeps a ref breadcrumb string up to date, and GetPluginVMList shows that
 * string to the user when it is left non-empty.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace GARLEZO
{
    /// <summary>
    /// Holds only static state, so all callers in the process share one discovered list, one loaded
    /// config and one Type value.
    /// </summary>
    class PluginMgr
    {
        /// <summary>
        /// Name of the registry value that GetMaxPlugin requires on a 3ds Max version key; a key
        /// without this value yields no entry.
        /// </summary>
        private const string installDirKeyName = "Installdir";
        /// <summary>
        /// Registry value read from the same key and used as the display Name of the 3ds Max entry.
        /// </summary>
        private const string produceKeyName = "ProductName";
        /// <summary>
        /// Used as the last path segment of the 3ds Max install directory. Path.Combine throws
        /// ArgumentNullException on a null segment, so this must be assigned before any 3ds Max
        /// entry is scanned or installed.
        /// </summary>
        public static string Type = null;
        /// <summary>
        /// Suffix of the version marker file; the full name is AppName followed by this, inside the
        /// install directory.
        /// </summary>
        private const string plugin_tt = "plugin.tt";

        /// <summary>
        /// Win32 INI writer: sets key=value under the section in the given file and creates the
        /// section or key when absent.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// Replaced by each GetRenderSoftConfigList call that finds plugin.json. GetPluginConfig
        /// iterates it, so at least one discovery must have loaded it before any lookup.
        /// </summary>
        public static List<PluginConfig> PluginConfigDictionary;

        /// <summary>
        /// Each entry's Id is the list count at the moment it was added, so Ids equal list
        /// positions until the next rescan clears the list.
        /// </summary>
        private static List<RenderSoftConfig> RenderSoftList = new List<RenderSoftConfig>();

        /// <summary>
        /// 返回渲染软件列表， Status： -1 ：软件不存在  0：软件存在，未安装  1：已安装   2： 已安装，但待升级
        /// </summary>
        public static List<RenderSoftConfig> GetRenderSoftConfigList(ref string exLineNo)
        {
            // Breadcrumb prefix. Concatenation with an int gives codes such as "grscl 1", and
            // later sections swap the prefix for "max ", "maya " or "c4d ".
            string locator = "grscl ";
            Console.WriteLine("loading render soft config list");
            // Every call starts the list from empty, so Ids restart at 0 and describe only the
            // latest scan.
            RenderSoftList.Clear();
            exLineNo = "";
            try
            {
                string pluginConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins","plugin.json");
                // With no config file the empty list is returned and exLineNo stays "", so
                // GetPluginVMList shows no error.
                if (!File.Exists(pluginConfigPath))
                {
                    Console.WriteLine("无插件配置文件");
                    return RenderSoftList;
                }
                exLineNo = locator + 1;
                //读配置
                using (var sr = new StreamReader(pluginConfigPath))
                {
                    // Deserialized with Newtonsoft.Json, replacing the whole previous list of
                    // plugin entries.
                    PluginConfigDictionary = JsonConvert.DeserializeObject<List<PluginConfig>>(sr.ReadToEnd());
                }
                exLineNo = locator + 2;

                //读注册表，获取软件信息
                List<RegistryView> listRegistryView = new List<RegistryView>();
                // On 64-bit Windows the 64-bit registry view is scanned before the 32-bit one, so
                // software found there gets the lower Ids.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    listRegistryView.Add(RegistryView.Registry64);
                    listRegistryView.Add(RegistryView.Registry32);
                }
                else
                {
                    listRegistryView.Add(RegistryView.Registry32);
                }
                Console.WriteLine(@"registry count = " + listRegistryView.Count);

                // In each view the Autodesk branch supplies 3ds Max and Maya, and the Uninstall
                // branch supplies Cinema 4D.
                foreach (RegistryView view in listRegistryView)
                {
                    //max start
                    RegistryKey autoDeskKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(@"SOFTWARE\Autodesk");
                    if (autoDeskKey != null)
                    {
                        // Sets both the prefix and the breadcrumb, so later codes read "max 4",
                        // "max 811" and so on.
                        exLineNo = locator = "max ";
                        RegistryKey maxKey = autoDeskKey.OpenSubKey("3dsmax");
                        if (maxKey != null)
                        {
                            int verno;
                            foreach (var item in maxKey.GetSubKeyNames())
                            {
                                exLineNo = locator + 4;
                                //获取主版本号，MAX2016以前子键为3dmax+版本号， 2016为3dmax+subkey+版本号
                                if (int.TryParse(item.Substring(0, 2), out verno))
                                {
                                    exLineNo = locator + 5;
                                    PluginConfig pluginConfig = GetPluginConfig(verno, RenderSoftType.Max, ref exLineNo);
                                    if (pluginConfig != null)
                                    {
                                        exLineNo = locator + 8;
                                        // For majors up to 14 the install values sit one level
                                        // deeper, so each child of the version key is passed to
                                        // GetMaxPlugin. For later majors the version key itself
                                        // holds them.
                                        if (verno <= 14)  //2014 及之前 版本
                                        {
                                            RegistryKey meKey = maxKey.OpenSubKey(item);
                                            //扫描 子子键KEY
                                            exLineNo = locator + 81;
                                            foreach (var subitem in meKey.GetSubKeyNames())
                                            {
                                                exLineNo = locator + 811;
                                                RenderSoftConfig softConfig = GetMaxPlugin(meKey, subitem, pluginConfig);
                                                exLineNo = locator + 812;
                                                if (softConfig != null)
                                                {
                                                    exLineNo = locator + 8121;
                                                    // Taking the count before Add makes the Id equal to
                                                    // the entry's index in RenderSoftList.
                                                    softConfig.Id = RenderSoftList.Count; //增加Id
                                                    // GetMaxPlugin leaves Version unset, so the matched
                                                    // plugin version is filled in here; SoftVersion
                                                    // stays 0 for 3ds Max entries.
                                                    softConfig.Version = pluginConfig.version;
                                                    RenderSoftList.Add(softConfig);
                                                    exLineNo = locator + 8122;

                                                }
                                            }
                                        }
                                        else  //2015 及之后版本
                                        {

                                            exLineNo = locator + 82;
                                            // Here the version subkey name itself is handed to
                                            // GetMaxPlugin, which opens it under the 3dsmax key.
                                            RenderSoftConfig softConfig = GetMaxPlugin(maxKey, item, pluginConfig);
                                            exLineNo = locator + 83;
                                            if (softConfig != null)
                                            {
                                                softConfig.Id = RenderSoftList.Count;  //增加Id
                                                exLineNo = locator + 831;
                                                softConfig.Version = pluginConfig.version;
                                                exLineNo = locator + 832;
                                                RenderSoftList.Add(softConfig);
                                            }
                                        }
                                    }


                                }
                            }
                        }
                        //max end

                        //maya start
                        exLineNo = locator = "maya ";
                        // Maya version subkeys are whole years such as "2020", unlike the
                        // two-digit 3ds Max prefix.
                        var mayaKey = autoDeskKey.OpenSubKey("maya");
                        if (mayaKey != null)
                        {
                            exLineNo = locator + 1;
                            Console.WriteLine(mayaKey.GetSubKeyNames());
                            foreach (var item in mayaKey.GetSubKeyNames())
                            {
                                exLineNo = locator + 2;
                                // Only versions that have a Setup\InstallPath subkey are
                                // considered; others are skipped without a breadcrumb change.
                                RegistryKey installPathkey = mayaKey.OpenSubKey(item + @"\Setup\InstallPath");
                                if (installPathkey != null)
                                {
                                    exLineNo = locator + 3;
                                    Console.WriteLine(item);
                                    int ver;
                                    // The whole subkey name must parse as an int, e.g. "2020"
                                    // gives 2020; names such as "2020-x64" are skipped.
                                    if (int.TryParse(item, out ver))
                                    {
                                        exLineNo = locator + 4;
                                        PluginConfig pluginConfig = GetPluginConfig(ver, RenderSoftType.Maya, ref exLineNo);
                                        if (pluginConfig != null)
                                        {
                                            exLineNo = locator + 5;
                                            var installToPath = installPathkey.GetValue("MAYA_INSTALL_LOCATION") as string;
                                            exLineNo = locator + 6;
                                            // The install location must be non-empty and exist on
                                            // disk, otherwise this version produces no entry.
                                            if (!string.IsNullOrEmpty(installToPath) && Directory.Exists(installToPath))
                                            {
                                                Console.WriteLine(installToPath);
                                                // Name is built as "Maya" plus the subkey, e.g.
                                                // "Maya2020", and SoftVersion keeps the parsed year
                                                // for later lookups.
                                                RenderSoftConfig softConfig = new RenderSoftConfig()
                                                {
                                                    Id = RenderSoftList.Count,
                                                    Version = pluginConfig.version,
                                                    Name = "Maya" + item,
                                                    Path = installToPath,
                                                    SoftType = RenderSoftType.Maya,
                                                    PluginFolder = pluginConfig.folder,
                                                    SoftVersion = ver,

                                                    Status = GetPluginStatus(pluginConfig, installToPath)
                                                };
                                                exLineNo = locator + 7;
                                                RenderSoftList.Add(softConfig);

                                            }
                                        }
                                    }

                                }
                            }
                        }

                        //maya end
                    }

                    //c4d start
                    {
                        exLineNo = locator = "c4d ";
                        // The Uninstall key is read from the same base key and view as the
                        // Autodesk branch, and it is scanned even when no Autodesk key exists.
                        RegistryKey uninstKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                        if (uninstKey != null)
                        {
                            Console.WriteLine("open uninstall");
                            foreach (var item in uninstKey.GetSubKeyNames())
                            {
                                // Matching is case-insensitive through ToUpper, so any uninstall
                                // entry whose key name begins with MAXON in any case is examined.
                                if (item.ToUpper().StartsWith("MAXON"))
                                {
                                    Console.WriteLine("c4d: " + item);
                                    RegistryKey installKey = uninstKey.OpenSubKey(item);
                                    if (installKey != null)
                                    {
                                        string ver = installKey.GetValue("DisplayVersion") as string;
                                        if (!string.IsNullOrEmpty(ver))
                                        {
                                            Console.WriteLine("version: " + ver);
                                            // Strips leading non-digit characters, e.g. "R21.207"
                                            // becomes "21.207". If the string runs out, the loop
                                            // breaks with it empty; the parse below then sees ""
                                            // and fails, so the entry is skipped.
                                            while (ver[0] < '0' || ver[0] > '9')
                                            {
                                                ver = ver.Substring(1);
                                                if (ver.Length == 0)
                                                    break;
                                            }
                                            // The major version is the text before the first dot,
                                            // or the whole string when there is no dot: "21.207"
                                            // gives 21, "2023" gives 2023.
                                            int idx = ver.IndexOf('.');
                                            if (idx == -1)
                                                idx = ver.Length;
                                            int verno;
                                            if (int.TryParse(ver.Substring(0, idx), out verno))
                                            {
                                                Console.WriteLine("verno: " + verno);
                                                // GetPluginConfig overwrites exLineNo with its own
                                                // "gpc" codes, so an exception later in this block
                                                // reports the last gpc code, not a c4d one.
                                                PluginConfig pluginConfig = GetPluginConfig(verno, RenderSoftType.C4D, ref exLineNo);
                                                if (pluginConfig != null)
                                                {
                                                    string installDir = installKey.GetValue("InstallLocation") as string;
                                                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                                                    {
                                                        // Name is "C4D" plus the parsed major, e.g. "C4D21",
                                                        // and Path is the uninstall entry's InstallLocation.
                                                        RenderSoftConfig softConfig = new RenderSoftConfig()
                                                        {
                                                            Id = RenderSoftList.Count,
                                                            Version = pluginConfig.version,
                                                            Name = "C4D" + verno,
                                                            Path = installDir,
                                                            SoftType = RenderSoftType.C4D,
                                                            PluginFolder = pluginConfig.folder,
                                                            SoftVersion = verno,
                                                            Status = GetPluginStatus(pluginConfig, installDir)
                                                        };
                                                        RenderSoftList.Add(softConfig);
                                                    }
                                                }

                                            }
                                        }

                                    }
                                }
                            }
                        }
                        else
                            Console.WriteLine("请出错");
                    }
                    //c4d end
                }
                // Cleared only when the whole scan finishes, so a non-empty exLineNo after the
                // call means an exception was caught.
                exLineNo = "";
            }
            catch (Exception ex)
            {
                // The breadcrumb and the exception text are joined. The entries added before the
                // failure are still returned, so callers get a partial list.
                exLineNo = exLineNo + "\n" + ex.ToString();
                Console.WriteLine(ex.ToString());
                return RenderSoftList;
            }
            return RenderSoftList;
        }

        /// <summary>
        /// Returns the first entry of PluginConfigDictionary, in file order, whose soft_type equals
        /// softType and whose type test accepts ver; returns null if none does. For example, type
        /// "&gt;=" with maxversions [2018] accepts 2020 and rejects 2017.
        /// </summary>
        private static PluginConfig GetPluginConfig(int ver, RenderSoftType softType, ref string exLineNo)
        {
            PluginConfig pluginConfig = null;
            foreach (var plugin in PluginConfigDictionary)
            {
                if(plugin.soft_type == softType)
                {
                    // The interpolation formats the literal, so this yields "gpc 6"; the other
                    // cases give "gpc 61" to "gpc 70".
                    exLineNo = $"gpc {6}";
                    switch (plugin.type)
                    {
                        case "=":  //等于
                            exLineNo = $"gpc {61}";
                            // For "=" any listed version may match, e.g. [2012, 2014] accepts 2014
                            // and rejects 2013.
                            if (plugin.maxversions.Count >= 1)
                            {
                                foreach (int v in plugin.maxversions)
                                {
                                    if (ver == v)
                                    {
                                        pluginConfig = plugin;
                                        break;
                                    }
                                }
                            }
                            exLineNo = $"gpc {62}";
                            break;
                        case ">":  //大于
                            exLineNo = $"gpc {63}";
                            // The relational cases only apply when maxversions holds exactly one
                            // value; an entry listing two or more versions is never chosen by
                            // them.
                            if(plugin.maxversions.Count == 1)
                            {
                                if (ver > plugin.maxversions.First())
                                {
                                    pluginConfig = plugin;
                                }
                            }
                            exLineNo = $"gpc {64}";
                            break;
                        case ">=":  //大于等于
                            exLineNo = $"gpc {65}";
                            if (plugin.maxversions.Count == 1)
                            {
                                if (ver >= plugin.maxversions.First())
                                {
                                    pluginConfig = plugin;
                                }
                            }
                            exLineNo = $"gpc {66}";
                            break;
                        case "<":  //小于
                            exLineNo = $"gpc {67}";
                            if (plugin.maxversions.Count == 1)
                            {
                                if (ver < plugin.maxversions.First())
                                {
                                    pluginConfig = plugin;
                                }
                            }
                            exLineNo = $"gpc {68}";
                            break;
                        case "<=":   //小于等于
                            exLineNo = $"gpc {69}";
                            if (plugin.maxversions.Count == 1)
                            {
                                if (ver <= plugin.maxversions.First())
                                {
                                    pluginConfig = plugin;
                                }
                            }
                            exLineNo = $"gpc {60}";
                            break;
                        // This case assigns nothing, so an entry with this type never matches;
                        // unknown type strings fall through the switch the same way.
                        case "<x<":
                            exLineNo = $"gpc {70}";
                            break;
                    }
                    // Stops at the first match, so when several entries qualify, the earlier one
                    // in plugin.json wins.
                    if (pluginConfig != null)
                        break;
                }

            }
            return pluginConfig;
        }

        /// <summary>
        /// 安装插件，传入渲染软件列表， 安装对软件的使用环境
        /// </summary>
        public static bool InstallPlugin(List<int> installArr)
        {
            // Goes false if any single install fails, but the loop keeps going so the remaining
            // Ids are still attempted.
            bool allOk = true;
            try
            {
                foreach (int item in installArr)
                {
                    // Ids refer to the latest GetRenderSoftConfigList result; an Id with no entry
                    // is skipped and does not make the result false.
                    RenderSoftConfig config = RenderSoftList.Find(m => m.Id == item);
                    if (config != null)
                    {
                        if (!InstallPlugin(config))
                        {
                            allOk = false;
                        }
                    }
                }
                // This runs after every selected install even if none was for 3ds Max.
                WriteMaxConfig();
            }
            catch (Exception ex)
            {
                Console.WriteLine("异常" + ex.ToString());
                // An exception here, including one from WriteMaxConfig, returns false even if some
                // installs already succeeded.
                return false;
            }
            return allOk;
        }

        /// <summary>
        /// Write max configs to let it load menu
        /// </summary>
        private static void WriteMaxConfig()
        {
            string[] vers = new string[]{
                "2012","2013","2014","2015","2016","2017","2018","2019","2020","2021","2022","2023","2024"
            };
            string[] locales = new string[]
            {
                "ENU","CHS"
            };
            foreach (var ver in vers)
            {
                foreach (var locale in locales)
                {
                    // The path has the form LocalApplicationData\Autodesk\3dsMax\2020 -
                    // 64bit\ENU\3dsmax.ini; only the 64-bit folders for the listed years and two
                    // locales are tried.
                    var ini = Path.Combine(new string[]{
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Autodesk","3dsMax",ver + " - 64bit", locale, "3dsmax.ini"
                    });
                    // Only ini files that already exist are edited, so a version or locale that
                    // was never started is left alone.
                    if (File.Exists(ini))
                    {
                        WritePrivateProfileString("MAXScript", "LoadStartupScripts", "1", ini);
                        WritePrivateProfileString("File Language Options", "LegacyFilesCanBeStoredUsingUTF8", "1", ini);
                        WritePrivateProfileString("Performance", "SaveFileProperties", "1", ini);
                    }
                }
            }
        }

        /// <summary>
        /// 安装插件，传入单个渲染软件信息， 安装对软件的使用环境
        /// </summary>
        public static bool InstallPlugin(RenderSoftConfig config)
        {
            string error = string.Empty;
            // Convenience overload that throws away the error text and keeps only the success
            // flag.
            return InstallPluginForError(config, ref error);
        }

        /// <summary>
        /// 安装插件，传入单个渲染软件信息， 安装对软件的使用环境
        /// </summary>
        public static bool InstallPluginForError(RenderSoftConfig config, ref string error)
        {
            try
            {
                // When no plugin folder is known, the entry is resolved again from SoftVersion and
                // SoftType. If no entry matches, the null result raises NullReferenceException,
                // which becomes a false return.
                if (string.IsNullOrEmpty(config.PluginFolder))
                {
                    string exLineNo = "";
                    PluginConfig pConfig = GetPluginConfig(config.SoftVersion, config.SoftType, ref exLineNo);
                    config.PluginFolder = pConfig.folder;
                    config.Version = pConfig.version;
                }
                string dest = GetScriptInstallDir(config.Path, config.SoftType);
                var ttFile = Path.Combine(dest, AppName + plugin_tt);

                try
                {
                    // First tries writing straight into the target. Access denied, as under a
                    // protected install folder, switches to staging the files in a new temp folder
                    // and copying them with an elevated xcopy.
                    WritePluginFile(dest, config);
                }
                catch (UnauthorizedAccessException)
                {

                    var tempDir = Path.Combine(Path.GetTempPath(), "PluginTemp" + Guid.NewGuid());
                    // Staging into the temp folder also runs the Maya prefs and 3ds Max ini steps
                    // of WritePluginFile, because those paths are per-user and need no elevation.
                    WritePluginFile(tempDir, config);

                    var prc = new Process();
                    prc.StartInfo.Verb = "runas";
                    prc.StartInfo.FileName = "xcopy.exe";
                    // Arguments are the quoted temp folder and the quoted target with a trailing
                    // backslash, which tells xcopy the destination is a directory.
                    prc.StartInfo.Arguments = "\"" + tempDir + "\" \"" + dest + "\\\"";
                    // The elevated copy is started but not waited on, so true here means the copy
                    // was launched. If the elevation prompt is refused, Start throws and the outer
                    // catch returns false.
                    prc.Start();
                }
                catch(Exception)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, is handed back to the caller.
                error = ex.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every file from plugins\&lt;PluginFolder&gt; under the application folder into
        /// destPath, then writes the version marker. After that it appends the auto-load line to
        /// Maya prefs, or updates the 3ds Max ini files.
        /// </summary>
        private static void WritePluginFile(string destPath, RenderSoftConfig config)
        {
            Directory.CreateDirectory(destPath);
            var ttFile = Path.Combine(destPath, AppName + plugin_tt);

            string fileName = "";
            string pluginName = "";
            var pluginclient2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pluginclient2.tt");
            var pluginclient3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pluginclient3.tt");
            // These two flags record whether pluginclient2.tt or pluginclient3.tt sits next to the
            // executable; they decide which 3ds Max menu script is installed as menu.ms.
            var jy = File.Exists(pluginclient2);
            var xiaomo = File.Exists(pluginclient3);
            //写入脚本
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", config.PluginFolder)))
            {
                var fName = Path.GetFileName(file);
                fileName = Path.GetFileNameWithoutExtension(file);
                // pluginName ends up as the base name of the last .py file enumerated; it stays ""
                // when the folder holds none.
                if (fName.EndsWith(".py", StringComparison.OrdinalIgnoreCase))
                    pluginName = fileName;
                var desFile = Path.Combine(destPath, fName);
                // Worked cases for 3ds Max. With only jy set, "menu2" is copied as menu.ms, while
                // "menu" and "menu3" are skipped. With neither flag set, "menu2" and "menu3" are
                // skipped and "menu" keeps its own name. If both flags are set, both variants
                // target menu.ms and the later copy wins.
                if (config.SoftType == RenderSoftType.Max)
                {
                    if ((jy || xiaomo) && fileName.StartsWith("menu"))
                    {
                        if (jy && fileName == "menu2")
                        {
                            desFile = Path.Combine(destPath, "menu.ms");
                        }
                        else if (xiaomo && fileName == "menu3")
                        {
                            desFile = Path.Combine(destPath, "menu.ms");
                        }
                        else
                        {
                            desFile = null;
                        }
                    }
                    else if (fileName == "menu2" || fileName == "menu3")
                    {
                        desFile = null;
                    }
                }
                // A null destination marks a skipped file; other files overwrite any existing
                // copy.
                if (desFile != null)
                    File.Copy(file, desFile, true);

            }
            //写入.tt 并当前PluginConfig记录的版本信息
            using (StreamWriter sw = new StreamWriter(ttFile))
            {
                sw.WriteLine(config.Version);
            }
            if (config.SoftType == RenderSoftType.Maya)
            {
                // Six candidate prefs files are tried per version, e.g. Documents\Maya\2020\prefs,
                // 2020\zh_cn\prefs and 2020-x64\en_us\prefs, each ending in pluginPrefs.mel.
                var autoPluginDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Maya");
                var exts = new string[] { "", "-x64" };
                var locales = new string[] { "zh_cn", "en_us", "" };
                foreach (var ext in exts)
                {
                    foreach (var locale in locales)
                    {
                        string scriptFile = null;
                        if (locale == string.Empty)
                        {
                            scriptFile = Path.Combine(autoPluginDir, config.SoftVersion.ToString() + ext, "prefs", "pluginPrefs.mel");
                        }
                        else
                        {
                            scriptFile = Path.Combine(new string[]{
                            autoPluginDir, config.SoftVersion.ToString() + ext, locale, "prefs", "pluginPrefs.mel"
                        });
                        }

                        if (File.Exists(scriptFile))
                        {
                            // pluginName holds the base name of the .py file enumerated from the
                            // plugin folder, so the Maya auto-load line names that script. The
                            // Contains check keeps repeated installs from appending the same line
                            // twice.
                            string appendContent = "evalDeferred(\"autoLoadPlugin(\\\"\\\", \\\"" + pluginName + ".py\\\", \\\"" + pluginName + "\\\")\");";
                            if (!File.ReadAllText(scriptFile).Contains(appendContent))
                                File.AppendAllLines(scriptFile, new List<string>() { appendContent });
                        }
                    }
                }
            }
            if (config.SoftType == RenderSoftType.Max)
            {
                // Repeats the same ini writes that the id-based InstallPlugin performs; writing
                // the same values again changes nothing.
                WriteMaxConfig();
            }
        }

        /// <summary>
        /// 卸载插件， 传入Id， 删除对应插件, uninstallArr = null  将会清理所有插件
        /// </summary>
        public static bool UninstallPlugin(List<int> uninstallArr)
        {
            try
            {
                if (uninstallArr == null)
                {
                    string exLineNo = "";
                    foreach (var config in GetRenderSoftConfigList(ref exLineNo))
                    {
                        Uninstall(config);
                    }

                }
                else
                {
                    foreach (int item in uninstallArr)
                    {
                        // Ids are resolved against the current RenderSoftList, so they must come
                        // from the latest scan.
                        RenderSoftConfig config = RenderSoftList.Find(m => m.Id == item);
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
            // For 3ds Max and Cinema 4D every file in the application's plugin folder is deleted.
            // For Maya only names shipped in the plugin folder are removed, because the Maya
            // plug-ins folder is shared. Deleting a name that is not present does not throw, and a
            // missing directory leaves nothing to delete.
            string dest = GetScriptInstallDir(config.Path, config.SoftType);
            if (!Directory.Exists(dest))
                return;
            List<string> files = null;
            switch (config.SoftType)
            {
                case RenderSoftType.Max:
                    files = Directory.GetFiles(dest).ToList();
                    break;
                case RenderSoftType.Maya:
                    // The file names come from the application's copy of the plugin folder, so a
                    // file under some other name stays in the Maya folder.
                    var pluginFiles = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", config.PluginFolder));
                    files = new List<string>();
                    foreach (var f in pluginFiles)
                    {
                        files.Add(Path.Combine(dest, Path.GetFileName(f)));
                    }
                    break;
                case RenderSoftType.C4D:
                    files = Directory.GetFiles(dest).ToList();
                    break;
            }
            foreach (var item in files)
            {
                File.Delete(item);
            }
            var ttFile = Path.Combine(dest, AppName + plugin_tt);
            // Deleting the marker makes GetPluginStatus report 0 on the next scan. For Maya this
            // explicit delete is the only thing that removes it, since the marker is not among the
            // shipped file names.
            File.Delete(ttFile);
        }


        /// <summary>
        /// 获取插件的安装状态
        /// </summary>
        private static int GetPluginStatus(PluginConfig config, string softPath)
        {
            // The directory is derived from the plugin entry's soft_type and the software path,
            // matching where WritePluginFile put the marker.
            var dest = GetScriptInstallDir(softPath, config.soft_type);
            var ttFile = Path.Combine(dest, AppName + plugin_tt);
            int result = 0;
            if (config == null)
            {
                result = -1;
            }
            else if (Directory.Exists(dest) && File.Exists(ttFile))
            {
                using (StreamReader sr = new StreamReader(ttFile))
                {
                    string curLine = sr.ReadLine();
                    double curVer = 0;
                    if (double.TryParse(curLine, out curVer))
                    {
                        if (curVer >= config.version)
                        {
                            result = 1;
                        }
                        else
                        {
                            result = 2;
                        }
                    }
                    else
                    {
                        result = 0;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opens item under meKey and builds an entry only when the Installdir value is present.
        /// Id, Version and SoftVersion are left for the caller; the status is computed right away
        /// from the install directory.
        /// </summary>
        private static RenderSoftConfig GetMaxPlugin(RegistryKey meKey, string item, PluginConfig config)
        {
            RegistryKey verMaxKey = meKey.OpenSubKey(item);
            if (verMaxKey.GetValueNames().Contains(installDirKeyName))
            {
                var meInstallDir = verMaxKey.GetValue(installDirKeyName) as string;
                var produce = verMaxKey.GetValue(produceKeyName) as string;
                RenderSoftConfig softConfig = new RenderSoftConfig()
                {
                    Name = produce,
                    Path = meInstallDir,
                    SoftType = config.soft_type,
                    PluginFolder = config.folder,
                    Status = GetPluginStatus(config, meInstallDir)
                };
                return softConfig;
            }
            return null;
        }
        /// <summary>
        /// 安装所有需要安装的插件
        /// </summary>
        public static void InstallAllPlugins()
        {
            // Rescans and queues every entry whose status is 0 (not installed) or 2 (older
            // version). Entries with status 1 or -1 are left alone, and the combined result of the
            // install is not returned.
            List<int> idsToInstallOrUpdate = new List<int>();
            string exLineNo = "";
            Console.WriteLine("ids:");
            var configs = GetRenderSoftConfigList(ref exLineNo);
            Console.WriteLine("exLineNo: " +exLineNo + JsonConvert.SerializeObject(configs));
            foreach (var item in configs)
            {
                if (item.Status == 0 || item.Status == 2)
                {
                    idsToInstallOrUpdate.Add(item.Id);
                    Console.WriteLine(item.Id);
                }
            }
            InstallPlugin(idsToInstallOrUpdate);
        }
        /// <summary>
        /// Cached after the first AppName read, so the table lookup and any exception from it
        /// happen only on that first read.
        /// </summary>
        private static string appname = null;
        private static string AppName
        {
            get
            {
                if (appname == null)
                {
                    var dic = new Dictionary<string, string>();
                    dic["kx"] = "quavera";
                    dic["ysx"] = "seltelor";
                    dic["ym"] = "tortetro";
                    appname = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                    // The entry assembly file name is cut at its first dot and lowercased, then
                    // looked up, so "kx.exe" maps to "quavera"; a name without a dot makes
                    // Substring throw, and a prefix not in the table throws KeyNotFoundException.
                    appname = dic[appname.Substring(0, appname.IndexOf(".")).ToLower()];
                }
                return appname;
            }
        }

        /// <summary>
        /// 3ds Max uses &lt;path&gt;\Scripts\Startup\&lt;AppName&gt;\&lt;Type&gt;, Maya uses the
        /// shared &lt;path&gt;\bin\plug-ins, and Cinema 4D uses
        /// &lt;path&gt;\plugins\&lt;AppName&gt;. Any other type gets null.
        /// </summary>
        private static string GetScriptInstallDir(string path, RenderSoftType soft_type)
        {
            switch (soft_type)
            {
                case RenderSoftType.Max:
                    return Path.Combine(path, "Scripts", "Startup", AppName, Type);
                case RenderSoftType.Maya:
                    return Path.Combine(path, "bin", "plug-ins");
                case RenderSoftType.C4D:
                    return Path.Combine(path, "plugins", AppName);
            }
            return null;
        }

        /// <summary>
        /// Builds one UI row per discovered entry. Status -1 hides all three buttons, 0 shows
        /// Install, 1 shows Uninstall, and 2 shows Uninstall and Upgrade. A status outside these
        /// leaves Status null and the visibilities at their default, which is Visible.
        /// </summary>
        public static List<RenderPluginVM> GetPluginVMList()
        {
            var pluginVMList = new List<RenderPluginVM>();
            string exLineNo = "";
            foreach (var config in GetRenderSoftConfigList(ref exLineNo))
            {
                RenderPluginVM pluginVM = new RenderPluginVM()
                {
                    Id = config.Id,
                    Name = config.Name,
                    Path = config.Path,
                    PluginFolder = config.PluginFolder,
                    Version = config.Version
                };
                switch (config.Status)
                {
                    case -1: //无对应插件
                        pluginVM.Status = "无对应插件";
                        pluginVM.InstallVisibility = Visibility.Collapsed;
                        pluginVM.UninstallVisibility = Visibility.Collapsed;
                        pluginVM.UpgradeVisibility = Visibility.Collapsed;
                        break;
                    case 0: //未安装
                        pluginVM.Status = "未安装";
                        pluginVM.InstallVisibility = Visibility.Visible;
                        pluginVM.UpgradeVisibility = Visibility.Collapsed;
                        pluginVM.UninstallVisibility = Visibility.Collapsed;
                        break;
                    case 1: //已安装
                        pluginVM.Status = "已安装";
                        pluginVM.UninstallVisibility = Visibility.Visible;
                        pluginVM.InstallVisibility = Visibility.Collapsed;
                        pluginVM.UpgradeVisibility = Visibility.Collapsed;
                        break;
                    case 2: //已安装 待升级
                        pluginVM.Status = "已安装/待升级";
                        pluginVM.InstallVisibility = Visibility.Collapsed;
                        pluginVM.UninstallVisibility = Visibility.Visible;
                        pluginVM.UpgradeVisibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
                pluginVMList.Add(pluginVM);
            }
            // A non-empty breadcrumb means discovery hit an exception. The message box shows the
            // code and exception text, and the rows found before the failure are still returned.
            if (!string.IsNullOrEmpty(exLineNo))
                MessageBox.Show("读取插件出错" + exLineNo, "请联系客服");
            return pluginVMList;
        }
    }

    /// <summary>
    /// Flat row for the plugin list view, carrying the status label and the visibilities of the
    /// install, uninstall and upgrade buttons.
    /// </summary>
    class RenderPluginVM
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Status { get; set; }
        public Visibility InstallVisibility { get; set; }
        public Visibility UninstallVisibility { get; set; }
        public Visibility UpgradeVisibility { get; set; }
        public string PluginFolder { get; set; }
        public double Version { get; set; }
    }

    /// <summary>
    /// One entry of plugin.json, read by Newtonsoft.Json; GetPluginConfig matches it by soft_type
    /// and by comparing a software version against maxversions using type.
    /// </summary>
    class PluginConfig
    {
        /// <summary>
        /// 插件版本号（3dmax需要）
        /// </summary>
        public double version { get; set; }
        /// <summary>
        /// 插件文件夹名， 如kx/c4d = kxplugin(目录及Plugins目录)
        /// </summary>
        public string folder { get; set; }
        /// <summary>
        /// 该插件对应的软件版本， 以及支持的数据, 如3dmax kx插件支持2014,2012
        /// </summary>
        public List<int> maxversions { get; set; }
        /// <summary>
        /// 支持的条件，  =：只支持maxversions中儲存的列表   >：支持大于maxversion中的版本
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 支持的软件
        /// </summary>
        public RenderSoftType soft_type { get; set; }
    }

    /// <summary>
    /// One discovered software install. Id is its index in RenderSoftList, Version is the plugin
    /// version from the matched entry, and Status uses the codes that GetPluginStatus returns.
    /// </summary>
    class RenderSoftConfig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Status： -1 ：软件不存在  0：软件存在，未安装  1：已安装   2： 已安装，但待升级
        /// </summary>
        public int Status { get; set; }
        public string PluginFolder { get; set; }
        public double Version { get; set; }

        public RenderSoftType SoftType { get; set; }
        /// <summary>
        /// The parsed Maya year or Cinema 4D major version; 3ds Max entries leave it at 0.
        /// </summary>
        public int SoftVersion { get; set; }
    }


}
