/*
 * Finds installed Max, Maya and C4D copies in the local-machine registry, then copies this
 * application's bundled plugin files into each copy's script or plug-in folder, or removes them
 * again. GetRenderSoftConfigList rebuilds the shared static RenderSoftList and gives each entry
 * its list position as Id; InstallPlugin and UninstallPlugin take those Ids, so a scan must run
 * before them, and any later scan renumbers the list. Installing uses GetScriptInstallDir to pick
 * the target folder and WritePluginFile and WriteOptimizerFile to copy files; when access is
 * denied it falls back to an elevated xcopy from a temp folder. The static Type chooses the plugin
 * subfolder through GetPluginFolder, and AppName, cached on first use, names the per-application
 * folders and the version file. The Cleanup methods delete earlier installs, and the public
 * cleanup entry only reaches Max installs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO.Compression;
using System.Security.Principal;
using SolreRa.Shared.Recorder;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace GARLEZO {
    /// <summary>
    /// All members are static, so Type, RenderSoftList and the cached AppName are shared by every
    /// caller in the process.
    /// </summary>
    class PluginMgr
    {
        /// <summary>
        /// 插件类型
        /// </summary>
        public static string Type = null;

        /// <summary>
        /// Filled only by GetRenderSoftConfigList, which clears it first; each entry's Id equals
        /// its index, and the Id-based install and uninstall calls look entries up here.
        /// </summary>
        private static List<RenderSoftConfig> RenderSoftList = new List<RenderSoftConfig>();

        /// <summary>
        /// Registry value names read from each Max version key: the install directory and the
        /// display name used for RenderSoftConfig.Name.
        /// </summary>
        const string installDirKeyName = "Installdir";
        const string produceKeyName = "ProductName";

        /// <summary>
        /// Win32 call that sets key=value in a section of an ini file. WriteMaxConfig only calls it
        /// on files that already exist.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern int WritePrivateProfileString(String section, String key, String value, String filePath);




        /// <summary>
        /// 获取本机软件列表
        /// </summary>
        /// <returns></returns>
        public static List<RenderSoftConfig> GetRenderSoftConfigList(ref string exLineNo)
        {
            // Each scan rebuilds the list from scratch. A failure anywhere ends the whole scan in
            // the catch below, keeping whatever entries were added before it.
            Logger.Info.Log("loading render soft config list");
            // exLineNo is a progress marker: a section prefix such as "max " or "maya " plus step
            // digits, updated as the scan goes. On success it ends empty; on failure it holds the
            // last marker reached plus the exception text, for example "max 811" when reading an
            // old-style Max subkey fails.
            string eExLineNo = "grscl ";
            // Clearing here is what makes Id equal to the list index, starting at 0 for every
            // scan.
            RenderSoftList.Clear();
            exLineNo = "";
            try
            {
                string pluginFolder = GetPluginFolder();
                // On a 64-bit OS both the 64-bit and 32-bit registry views are scanned in turn,
                // and entries from both go into the same list.
                List<RegistryView> registryList = new List<RegistryView>();
                if (Environment.Is64BitOperatingSystem)
                {
                    registryList.Add(RegistryView.Registry64);
                    registryList.Add(RegistryView.Registry32);
                }
                else
                {
                    registryList.Add(RegistryView.Registry32);
                }
                
                Logger.Info.Log("registry count = " + registryList.Count.ToString());
                foreach (RegistryView registryView in registryList)
                {
                  
                    // Every section below repeats for each view. The vendor key holds both the Max
                    // and Maya entries, so neither is scanned when it is missing; C4D comes from
                    // the Uninstall key and is scanned either way.
                    RegistryKey localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                    RegistryKey autodesk = localKey64.OpenSubKey("SOFTWARE\\Autodesk");
                    if (autodesk != null)
                    {
                        exLineNo = eExLineNo = "max ";
                        RegistryKey max = autodesk.OpenSubKey("3dsmax");
                        if (max != null)
                        {
                            foreach (string software in max.GetSubKeyNames())
                            {
                                exLineNo = eExLineNo + "4";
                                int version;
                                // The major version comes from the first two characters of the
                                // subkey name, for example "26.0" gives 26. A name shorter than
                                // two characters makes Substring throw, which ends the scan
                                // through the catch.
                                if (int.TryParse(software.Substring(0, 2), out version))
                                {
                                    exLineNo = eExLineNo + "8";
                                    // Versions up to 14 keep one more level of subkeys under the
                                    // version key, and each of those is checked for an install
                                    // directory; newer versions hold the install values directly
                                    // on the version key.
                                    if (version <= 14)
                                    {
                                        RegistryKey _2014Key = max.OpenSubKey(software);
                                        exLineNo = eExLineNo + "81";
                                        foreach (string sItem in _2014Key.GetSubKeyNames())
                                        {
                                            exLineNo = eExLineNo + "811";
                                            // GetMaxPlugin returns null when the key has no
                                            // install-directory value, and such keys are skipped.
                                            RenderSoftConfig config = GetMaxPlugin(_2014Key, sItem, RenderSoftType.Max, version, pluginFolder);
                                            exLineNo = eExLineNo + "812";
                                            if (config != null)
                                            {
                                                exLineNo = eExLineNo + "8121";
                                                config.Id = RenderSoftList.Count;
                                                RenderSoftList.Add(config);
                                                exLineNo = eExLineNo + "8122";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        exLineNo = eExLineNo + "82";
                                        RenderSoftConfig config = GetMaxPlugin(max, software, RenderSoftType.Max, version, pluginFolder);
                                        exLineNo = eExLineNo + "83";
                                        if (config != null)
                                        {
                                            // Id is set from the count before Add, so it equals
                                            // the index the entry is about to take.
                                            config.Id = RenderSoftList.Count;
                                            exLineNo = eExLineNo + "831";
                                            exLineNo = eExLineNo + "832";
                                            RenderSoftList.Add(config);
                                        }
                                    }
                                }
                            }
                        }
                        // Maya subkeys must be plain integers such as "2024" (version 2024, name
                        // "Maya2024"), and they need a Setup\InstallPath key whose
                        // install-location value names an existing directory.
                        exLineNo = eExLineNo = "maya ";
                        RegistryKey maya = autodesk.OpenSubKey("maya");
                        if (maya != null)
                        {
                            exLineNo = eExLineNo + "1";
                            Logger.Info.Log(string.Join(", ", maya.GetSubKeyNames()));
                            foreach (string software in maya.GetSubKeyNames())
                            {
                                exLineNo = eExLineNo + "2";
                                RegistryKey setup_key = maya.OpenSubKey(software + @"\Setup\InstallPath");
                                if (setup_key != null)
                                {
                                    exLineNo = eExLineNo + "3";
                                    Logger.Info.Log(software);
                                    int version;
                                    // Unlike the Max branch, the whole subkey name must parse, so
                                    // a name like "2024.5" is skipped.
                                    if (int.TryParse(software, out version))
                                    {
                                        exLineNo = eExLineNo + "5";
                                        var dir = setup_key.GetValue("MAYA_INSTALL_LOCATION") as string;
                                        exLineNo = eExLineNo + "6";
                                        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                                        {
                                            Logger.Info.Log(dir);
                                            // Version is the plugin version written to the version
                                            // file at install; SoftVersion is the host version
                                            // used to find the Maya prefs folders.
                                            RenderSoftConfig config = new RenderSoftConfig
                                            {
                                                Id = RenderSoftList.Count,
                                                Version = 1,
                                                Name = "Maya" + software,
                                                Path = dir,
                                                SoftType = RenderSoftType.Maya,
                                                PluginFolder = pluginFolder,
                                                SoftVersion = version,
                                                Status = GetPluginStatus(dir, RenderSoftType.Maya)
                                            };
                                            exLineNo = eExLineNo + "7";

                                            RenderSoftList.Add(config);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // C4D installs come from the standard Uninstall key of the same registry view,
                    // and only entries whose names start with the prefix below, compared in upper
                    // case, are used.
                    exLineNo = eExLineNo = "c4d ";
                    var c4d_file = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                    if (c4d_file != null)
                    {
                        Logger.Info.Log("open uninstall");
                        foreach (var item in c4d_file.GetSubKeyNames())
                        {
                            if (item.ToUpper().StartsWith("MAXON"))
                            {
                                Logger.Info.Log("c4d: " + item);
                                var regeditKey = c4d_file.OpenSubKey(item);
                                if (regeditKey != null)
                                {
                                    var versionStr = regeditKey.GetValue("DisplayVersion") as string;
                                    // Entries without a display version are skipped.
                                    if (!string.IsNullOrEmpty(versionStr))
                                    {
                                        // The major version is taken from the display version:
                                        // leading non-digits are stripped, then everything before
                                        // the first '.' is parsed. For example "R21.115" becomes
                                        // "21.115", then "21", giving 21 and the name "C4D21".
                                        Logger.Info.Log("version: " + versionStr);
                                        //去除字符串首位非数字
                                        while (versionStr[0] > '9' || versionStr[0] < '0')
                                        {
                                            versionStr = versionStr.Substring(1);
                                            if (versionStr.Length == 0)
                                            {
                                                break;
                                            }
                                        }
                                        // If stripping left nothing, IndexOf returns -1, index
                                        // becomes 0 and the empty substring fails TryParse, so
                                        // that entry is skipped.
                                        int index = versionStr.IndexOf('.');
                                        if (index == -1)
                                        {
                                            index = versionStr.Length;
                                        }
                                        int verno;
                                        if (int.TryParse(versionStr.Substring(0, index), out verno))
                                        {
                                            Logger.Info.Log("verno: " + verno);
                                            var path = regeditKey.GetValue("InstallLocation") as string;
                                            // The entry is added only when its install location
                                            // exists as a directory.
                                            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                                            {
                                                var config = new RenderSoftConfig()
                                                {
                                                    Id = RenderSoftList.Count,
                                                    Version = 1,
                                                    Name = "C4D" + verno,
                                                    Path = path,
                                                    SoftType = RenderSoftType.C4D,
                                                    PluginFolder = pluginFolder,
                                                    SoftVersion = verno,
                                                    Status = GetPluginStatus(path, RenderSoftType.C4D)
                                                };
                                                RenderSoftList.Add(config);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the Uninstall key cannot be opened in this view.
                        Logger.Info.Log("请出错");
                    }
                }
                // Clearing the marker tells the caller the whole scan finished without an
                // exception.
                exLineNo = "";
            }
            catch (Exception e)
            {
                // The last progress marker is kept, and the exception text is added after a
                // newline.
                exLineNo = exLineNo + "\n" + e.ToString();
                Logger.Info.Log(e.ToString());
            }
            // The shared static list itself is returned, not a copy, so the next scan also clears
            // the list a caller is holding.
            return RenderSoftList;
        }

        /// <summary>
        /// 安装插件
        /// </summary>
        /// <returns>是否成功</returns>
        public static bool InstallPlugin(List<int> installArr)
        {
            // Ids with no matching entry in the last scan are skipped silently. A failed install
            // sets the result to false but the loop carries on with the other Ids.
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
                // Runs once after the loop whatever was installed; a Max install has already run
                // it in WritePluginFile too.
                WriteMaxConfig();
            }
            catch (Exception e)
            {
                Logger.Info.Log("异常"+e.ToString());
                // Only an exception from the lookup loop or WriteMaxConfig ends up here, because
                // InstallPluginForError catches its own errors and returns false instead.
                return false;
            }
            return allOk;
        }
        private static void WriteMaxConfig()
        {
           // Tries 13 versions times 2 languages, so 26 candidate ini paths under the user's local
           // application data. Files that do not exist are skipped, so no new ini file is created.
           var  maxVersrion= new string[] { "2012", "2013", "2014", "2015", "2016","2017","2018","2019","2020","2021","2022","2023","2024"};
            var versLang= new string[] { "ENU", "CHS" };
            foreach(var vers in maxVersrion)
            {
                foreach(var lang in versLang)
                {
                    var iniPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "3dsMax",vers + " - 64bit",lang, "3dsmax.ini");
                    if (System.IO.File.Exists(iniPath))
                    {
                        // These three settings are set to "1" in every ini file found, replacing
                        // any value already there.
                        WritePrivateProfileString("MAXScript", "LoadStartupScripts", "1", iniPath);
                        WritePrivateProfileString("File Language Options", "LegacyFilesCanBeStoredUsingUTF8", "1", iniPath);
                        WritePrivateProfileString("Performance", "SaveFileProperties", "1", iniPath);
                    }
                }
            }
           
        }
        /// <summary>
        /// 安装插件
        /// </summary>
        /// <param name="config"></param>
        public static bool InstallPlugin(RenderSoftConfig config)
        {
            // The error text is thrown away; callers that need it use InstallPluginForError.
            string error = string.Empty;
            return InstallPluginForError(config, ref error);
        }

        public static bool InstallPluginForError(RenderSoftConfig config,ref string error)
        {
            // Any exception returns false and puts its text in error; true means both the plugin
            // copy and the optimizer copy finished or were handed to an elevated copy.
            try
            {
                // Entries built elsewhere may lack these fields, so they are filled with the
                // current plugin folder and a minimum plugin version of 1, which is the value
                // written to the version file.
                if (string.IsNullOrEmpty(config.PluginFolder))
                {
                    config.PluginFolder = GetPluginFolder();
                }
                if (config.Version <= 0)
                {
                    config.Version = 1;
                }
                // With hasType false the Max base is Scripts\Startup\AppName. Adding the plugin
                // folder below gives the same path that GetScriptInstallDir returns with hasType
                // true; for C4D it gives plugins\AppName\<folder>. Maya copies straight into
                // bin\plug-ins.
                string baseDir = GetScriptInstallDir(config.Path, config.SoftType, false);
                string copyPath = baseDir;
                if (config.SoftType != RenderSoftType.Maya)
                {
                    copyPath = System.IO.Path.Combine(baseDir, GetPluginFolder());
                }
                // Only UnauthorizedAccessException falls back to the elevated copy; any other
                // exception reaches the outer catch through the rethrow below.
                try
                {
                    WritePluginFile(copyPath, config);
                }catch(UnauthorizedAccessException){
                    WriteRunasTemp(copyPath,config, WritePluginFile);
                }catch(Exception){
                    throw;
                }
              
                // Optimizer files go beside the plugin folder, under the base directory and not
                // under the plugin subfolder.
                string optimizerpath = System.IO.Path.Combine(baseDir, "Optimizers");
                Logger.Info.Log(optimizerpath);
                try
                {
                    WriteOptimizerFile(optimizerpath, config);
                }
                catch (UnauthorizedAccessException)
                {

                    WriteRunasTemp(optimizerpath, config, WriteOptimizerFile);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                error = e.ToString();
                return false;
            }
            return true;
        }
        static void WriteRunasTemp(string copyPath, RenderSoftConfig config,Action<string, RenderSoftConfig> callback)
        {
            // The callback writes into a fresh, unique temp directory first, so the elevated xcopy
            // has a complete source to copy from.
            string temp1 = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PluginTemp" + Guid.NewGuid().ToString());
            callback.Invoke(temp1, config);
            Process info = new Process();
            // The "runas" verb asks Windows to run xcopy elevated. The trailing backslash on the
            // destination makes xcopy treat it as a directory. Without /E only top-level files are
            // copied, which matches the flat layout both callbacks write.
            info.StartInfo.Verb = "runas";
            info.StartInfo.FileName = "xcopy.exe";
            info.StartInfo.Arguments = "\"" + temp1 + "\" \"" + copyPath + "\\\"";
            // The method returns once the process has started; it does not wait for xcopy to
            // finish or check its exit code.
            info.Start();
        }
        static void WriteOptimizerFile(string destPath, RenderSoftConfig config)
        {
            // Copies every top-level file from the optimizer folder next to the executable,
            // overwriting existing files. When that folder is missing nothing happens, and the
            // destination is not even created.
            var path2 = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "optimizer");
            if (Directory.Exists(path2))
            {
                Directory.CreateDirectory(destPath);
                foreach (var item in Directory.GetFiles(path2))
                {
                    File.Copy(item, System.IO.Path.Combine(destPath, System.IO.Path.GetFileName(item)),true);
                }
            }
        }

        static void WritePluginFile(string destPath, RenderSoftConfig config)
        {
            // Copies the bundled files for config.PluginFolder, adds the Max menu script, writes
            // the version file, registers the Maya autoload line, and for Max updates the ini
            // files, in that order.
            Logger.Info.Log("正在安装" + destPath);
            Directory.CreateDirectory(destPath);
            // The version file is named AppName followed by "plugin.tt"; Uninstall and
            // CleanupMayaPluginFiles delete it by the same name.
            string versionfile = System.IO.Path.Combine(destPath, AppName + plugin_tt);
            string fileToCopyName = string.Empty;
            // Only top-level files of plugins\<PluginFolder> next to the executable are copied,
            // and existing files are overwritten. A missing source folder throws and the install
            // fails.
            foreach (var item in Directory.GetFiles(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", config.PluginFolder)))
            {
                string name = System.IO.Path.GetFileName(item);
                // The Maya autoload line below uses the .py plugin's name.
                if (item.EndsWith(".py", StringComparison.OrdinalIgnoreCase))
                    fileToCopyName = System.IO.Path.GetFileNameWithoutExtension(item);
                var dest = System.IO.Path.Combine(destPath, name);
                if (dest != null)
                {
                    File.Copy(item, dest, true);
                }
            }

            if (config.SoftType == RenderSoftType.Max)
            {
                string menuFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "menu.ms");
                if (File.Exists(menuFile))
                {
                    // menu.ms goes into the parent of destPath; for a normal Max install that is
                    // Scripts\Startup\AppName, one level above the plugin subfolder.
                    File.Copy(menuFile, Path.Combine(Path.GetDirectoryName(destPath), "menu.ms"),true);
                }
            }
            using (StreamWriter w = new StreamWriter(versionfile))
            {
                // Overwrites any earlier version file with the current plugin version.
                w.WriteLine(config.Version);
            }
            if (config.SoftType == RenderSoftType.Maya)
            {
                // Checks 2 folder suffixes times 3 language subfolders, so six pluginPrefs.mel
                // paths under Documents\Maya\<SoftVersion>. Only files that already exist are
                // changed.
                string mayaPrefs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Maya");
                string[] mayaDirs = new string[] { "", "-x64" };
                string[] langList = new string[] { "zh_cn", "en_us", "" };
                foreach (string postFix in mayaDirs)
                {
                    foreach (string lang in langList)
                    {
                        string prefsPath = null;
                        if (lang == string.Empty)
                        {
                            prefsPath = System.IO.Path.Combine(mayaPrefs, config.SoftVersion.ToString() + postFix, @"prefs", "pluginPrefs.mel");
                        }
                        else
                        {
                            prefsPath =  System.IO.Path.Combine(mayaPrefs, config.SoftVersion.ToString() + postFix, lang, "prefs", "pluginPrefs.mel");
                        }
                        if (System.IO.File.Exists(prefsPath))
                        {
                            // With a .py plugin named X this builds
                            // evalDeferred("autoLoadPlugin(\"\", \"X.py\", \"X\")");. When several
                            // .py files were copied, X is the last one enumerated.
                            String p = "evalDeferred(\"autoLoadPlugin(\\\"\\\", \\\"" + fileToCopyName + ".py\\\", \\\"" + fileToCopyName + "\\\")\");";
                            // The line is appended only when that exact text is not already in the
                            // file, so repeated installs do not add it twice.
                            if (!System.IO.File.ReadAllText(prefsPath).Contains(p))
                            {
                                System.IO.File.AppendAllLines(prefsPath, new List<string> { p });
                            }
                        }
                    }
                }
            }

            if (config.SoftType == RenderSoftType.Max)
            {
                WriteMaxConfig();
            }

        }

        /// <summary>
        /// 卸载插件
        /// </summary>
        /// <returns>是否成功</returns>
        public static bool UninstallPlugin(List<int> uninstallArr)
        {
            try
            {
                // With a null list every install found by a fresh scan is uninstalled. That scan
                // replaces RenderSoftList and renumbers the Ids.
                if (uninstallArr == null) //如果id是空的则全部卸载
                {
                    string mess = "";
                    var list = GetRenderSoftConfigList(ref mess);
                    foreach (var item in list)
                    {
                        Uninstall(item);
                    }
                    return true;
                }
                foreach (int id in uninstallArr)
                {
                    // Ids are looked up in the list from the last scan; unknown Ids are skipped.
                    // The first exception stops the loop and returns false, leaving any remaining
                    // Ids untouched.
                    var config = RenderSoftList.Find(m => m.Id == id);
                    if (config != null)
                    {
                        Uninstall(config);
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        static void Uninstall(RenderSoftConfig config)
        {
            // hasType is true, so for Max only the current Type subfolder is cleared. Only
            // top-level files are removed, subfolders are kept, and nothing is done if the folder
            // does not exist.
            string dir = GetScriptInstallDir(config.Path, config.SoftType, true);
            // C4D gets the current plugin folder added to plugins\AppName here, so it matches the
            // install path built in InstallPluginForError.
            if (config.SoftType == RenderSoftType.C4D)
            {
                dir = System.IO.Path.Combine(dir, GetPluginFolder());
            }
            if (!Directory.Exists(dir))
            {
                return;
            }
            List<string> files = null;
            switch (config.SoftType)
            {
                case RenderSoftType.Max:
                    files = Directory.GetFiles(dir).ToList();
                    break;
                case RenderSoftType.Maya:
                    // Maya shares bin\plug-ins with other plugins, so only files named like those
                    // in this application's bundled plugin folder are deleted there.
                    var dlArr= Directory.GetFiles(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", config.PluginFolder));
                    files = new List<string>();
                    foreach(var tmppath in dlArr)
                    {
                        files.Add( System.IO.Path.Combine(dir, System.IO.Path.GetFileName(tmppath)));
                    }
                    break;
                case RenderSoftType.C4D:
                    files = Directory.GetFiles(dir).ToList();
                    break;
                default:
                    break;
            }
            foreach (string f in files)
            {
                File.Delete(f);
            }
            // The version file is deleted last, inside the same folder; File.Delete does not throw
            // when the file is already gone.
            File.Delete(System.IO.Path.Combine(dir, AppName + plugin_tt));
        }

        /// <summary>
        /// Cache for AppName, filled on first read and never reset.
        /// </summary>
        private static string appname = null;

        private static string AppName
        {
            get
            {
                // The key is the entry assembly's file name up to its first '.', lower-cased, so
                // "KX.App.exe" gives "kx". A name missing from the dictionary throws
                // KeyNotFoundException, and a file name with no '.' makes Substring throw.
                if (appname == null)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict["kx"] = "quavera";
                    dict["ysx"] = "seltelor";
                    dict["ym"] = "tortetro";
                    appname = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                    appname = dict[appname.Substring(0, appname.IndexOf(".")).ToLower()];
                }
                return appname;
            }
        }

        private static string GetPluginFolder()
        {
            // Falls back to "Pictures" when Type is null, empty or whitespace, so the result is
            // never empty.
            if (!string.IsNullOrWhiteSpace(Type))
            {
                return Type;
            }
            return "Pictures";
        }

        private static bool CanUseRenderSoft(RenderSoftConfig config)
        {
            if (config == null)
            {
                return false;
            }
            // When Type is "Pictures" in any casing, only Max entries pass. Any other Type,
            // including null, lets all three host types pass, even though GetPluginFolder then
            // returns "Pictures" as well.
            return !string.Equals(Type, "Pictures", StringComparison.OrdinalIgnoreCase) || config.SoftType == RenderSoftType.Max;
        }

        private static int GetPluginStatus(string softPath, RenderSoftType softType)
        {
            // Returns 1 when the install directory holds at least one file at any depth, and 0
            // otherwise, including when the directory is missing. The default hasType means Max is
            // checked in its plugin subfolder, while Maya is checked in the shared bin\plug-ins
            // folder.
            string installDir = GetScriptInstallDir(softPath, softType);
            if (!Directory.Exists(installDir))
            {
                return 0;
            }
            return Directory.GetFiles(installDir, "*", SearchOption.AllDirectories).Length > 0 ? 1 : 0;
        }



        private static string GetScriptInstallDir(string path, RenderSoftType soft_type, bool hasType = true)
        {
            // hasType only changes the Max path. Types other than the three listed return null.
            switch (soft_type)
            {
                case RenderSoftType.Max:
                    string maxbase = System.IO.Path.Combine(path, "Scripts", "Startup", AppName);
                    if (hasType)
                        return System.IO.Path.Combine(maxbase, GetPluginFolder());
                    return maxbase;
                case RenderSoftType.Maya:
                    return System.IO.Path.Combine(path, "bin", "plug-ins");
                case RenderSoftType.C4D:
                    return System.IO.Path.Combine(path, "plugins", AppName);
                default:
                    return null;
            }
        }

        const string plugin_tt = "plugin.tt";

        private static RenderSoftConfig GetMaxPlugin(RegistryKey meKey, string item, RenderSoftType softType, int version, string pluginFolder)
        {
            // Returns null when the key has no install-directory value. Id is left for the caller
            // to set, and Name is null when no product name value exists.
            RegistryKey mekey = meKey.OpenSubKey(item);
            if (mekey.GetValueNames().Contains(installDirKeyName))
            {
                string dir = mekey.GetValue(installDirKeyName) as string;
                string produceKey = mekey.GetValue(produceKeyName) as string;
                return new RenderSoftConfig
                {
                    Name = produceKey,
                    Path = dir,
                    Version = 1,
                    SoftType = softType,
                    PluginFolder = pluginFolder,
                    SoftVersion = version,
                    Status = GetPluginStatus(dir, softType)
                };
            }
            return null;
        }

        /// <summary>
        /// 安装前清理操作，清理3ds Max插件
        /// </summary>
        private static void CleanupBeforeInstall()
        {
            try
            {
                // Exceptions are logged and swallowed, so a failed cleanup never stops the caller.
                CleanupAllRenderSoftPlugins();
            }
            catch (Exception e)
            {
                Logger.Info.Log($"清理操作异常: {e.Message}");
            }
        }

        /// <summary>
        /// 清理所有3ds Max插件文件
        /// </summary>
        private static void CleanupAllRenderSoftPlugins()
        {
            try
            {
                // Uses the same 64-bit and 32-bit view choice as the scan, but only Max installs
                // are visited.
                List<RegistryView> registryList = new List<RegistryView>();
                if (Environment.Is64BitOperatingSystem)
                {
                    registryList.Add(RegistryView.Registry64);
                    registryList.Add(RegistryView.Registry32);
                }
                else
                {
                    registryList.Add(RegistryView.Registry32);
                }

                foreach (RegistryView registryView in registryList)
                {
                    CleanupMaxPlugins(registryView);
                }
            }
            catch (Exception e)
            {
                Logger.Info.Log($"扫描3ds Max失败: {e.Message}");
            }
        }

        /// <summary>
        /// 清理3ds Max插件文件
        /// </summary>
        private static void CleanupMaxPlugins(RegistryView registry)
        {
            try
            {
                RegistryKey localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registry);
                RegistryKey autodesk = localKey64.OpenSubKey("SOFTWARE\\Autodesk");
                if (autodesk == null)
                    return;

                RegistryKey max = autodesk.OpenSubKey("3dsmax");
                if (max == null)
                    return;

                foreach (string software in max.GetSubKeyNames())
                {
                    // Each version key has its own try, so one failing version does not stop the
                    // others.
                    try
                    {
                        int version;
                        // Math.Min keeps a one-character name from throwing; a name like "9"
                        // parses as 9 and goes to the nested branch.
                        if (!int.TryParse(software.Substring(0, Math.Min(2, software.Length)), out version))
                            continue;

                        if (version <= 14)
                        {
                            RegistryKey _2014Key = max.OpenSubKey(software);
                            if (_2014Key == null)
                                continue;

                            foreach (string sItem in _2014Key.GetSubKeyNames())
                            {
                                CleanupMaxPluginByRegistryKey(_2014Key, sItem);
                            }
                        }
                        else
                        {
                            CleanupMaxPluginByRegistryKey(max, software);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Info.Log($"清理 3ds Max {software} 失败: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info.Log($"清理 3ds Max 插件失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 根据注册表项清理单个3ds Max插件
        /// </summary>
        private static void CleanupMaxPluginByRegistryKey(RegistryKey parentKey, string keyName)
        {
            try
            {
                RegistryKey mekey = parentKey.OpenSubKey(keyName);
                if (mekey == null)
                    return;

                if (!mekey.GetValueNames().Contains(installDirKeyName))
                    return;

                // Keys whose install directory is empty or missing are skipped.
                string dir = mekey.GetValue(installDirKeyName) as string;
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    return;

                // 清理 QuaveRa 插件目录
                string kxpluginDir = Path.Combine(dir, "Scripts", "Startup", AppName);
                if (Directory.Exists(kxpluginDir))
                {
                    try
                    {
                        Directory.Delete(kxpluginDir, true);
                        Logger.Info.Log($"已清理 3ds Max 插件目录: {kxpluginDir}");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // When a recursive delete is denied, CleanupMaxPluginFiles retries item by
                        // item, so whatever can be removed still is.
                        CleanupMaxPluginFiles(kxpluginDir);
                    }
                    catch (Exception ex)
                    {
                        Logger.Info.Log($"清理失败 {kxpluginDir}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info.Log($"处理注册表键 {keyName} 失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 清理单个软件的插件文件
        /// </summary>
        private static void CleanupRenderSoftPlugin(RenderSoftConfig config)
        {
            // With hasType false the Max target is the whole Scripts\Startup\AppName folder and
            // C4D's is plugins\AppName, so every plugin subfolder is removed; Maya only loses the
            // files it would install.
            string pluginDir = GetScriptInstallDir(config.Path, config.SoftType, false);
            if (string.IsNullOrEmpty(pluginDir))
                return;

            switch (config.SoftType)
            {
                case RenderSoftType.Max:
                    // 删除整个插件目录
                    if (Directory.Exists(pluginDir))
                    {
                        try
                        {
                            Directory.Delete(pluginDir, true);
                            Logger.Info.Log($"已清理 3ds Max 插件目录: {pluginDir}");
                        }
                        catch (UnauthorizedAccessException)
                        {
                            CleanupMaxPluginFiles(pluginDir);
                        }
                        catch (Exception ex)
                        {
                            Logger.Info.Log($"清理 3ds Max 插件目录失败: {ex.Message}");
                        }
                    }
                    else
                    {
                        Logger.Info.Log($"3ds Max 插件目录不存在: {pluginDir}");
                    }
                    break;

                case RenderSoftType.Maya:
                    // Maya插件安装在bin/plug-ins下，需要删除特定文件
                    if (Directory.Exists(pluginDir))
                    {
                        CleanupMayaPluginFiles(pluginDir, config);
                    }
                    else
                    {
                        Logger.Info.Log($"Maya 插件目录不存在: {pluginDir}");
                    }
                    break;

                case RenderSoftType.C4D:
                    if (Directory.Exists(pluginDir))
                    {
                        try
                        {
                            // C4D has no item-by-item fallback; any failure is only logged.
                            Directory.Delete(pluginDir, true);
                            Logger.Info.Log($"已清理 C4D 插件目录: {pluginDir}");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info.Log($"清理 C4D 插件目录失败: {ex.Message}");
                        }
                    }
                    else
                    {
                        Logger.Info.Log($"C4D 插件目录不存在: {pluginDir}");
                    }
                    break;
            }
        }

        /// <summary>
        /// 清理3ds Max插件文件（逐个删除而不是删除整个目录）
        /// </summary>
        private static void CleanupMaxPluginFiles(string baseDir)
        {
            try
            {
                // 删除所有子目录和文件
                string[] directories = Directory.GetDirectories(baseDir);
                foreach (string dir in directories)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                        Logger.Info.Log($"已清理子目录: {dir}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Info.Log($"清理子目录失败 {dir}: {ex.Message}");
                    }
                }

                string[] files = Directory.GetFiles(baseDir);
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                        Logger.Info.Log($"已删除文件: {file}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Info.Log($"删除文件失败 {file}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info.Log($"清理 Max 插件文件失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 清理Maya插件文件
        /// </summary>
        private static void CleanupMayaPluginFiles(string pluginDir, RenderSoftConfig config)
        {
            try
            {
                // 获取要清理的文件名（在安装时写入的文件）
                if (string.IsNullOrEmpty(config.PluginFolder))
                    return;

                string path2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", config.PluginFolder);
                if (!Directory.Exists(path2))
                    return;

                // 获取将要被安装的文件名
                foreach (string item in Directory.GetFiles(path2))
                {
                    string name = Path.GetFileName(item);
                    string targetFile = Path.Combine(pluginDir, name);

                    if (File.Exists(targetFile))
                    {
                        try
                        {
                            File.Delete(targetFile);
                            Logger.Info.Log($"已删除 Maya 插件文件: {targetFile}");
                        }
                        catch (Exception ex)
                        {
                            Logger.Info.Log($"删除 Maya 插件文件失败 {targetFile}: {ex.Message}");
                        }
                    }
                }

                // 清理版本配置文件
                string versionfile = Path.Combine(pluginDir, AppName + plugin_tt);
                if (File.Exists(versionfile))
                {
                    try
                    {
                        File.Delete(versionfile);
                        Logger.Info.Log($"已删除 Maya 配置文件: {versionfile}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Info.Log($"删除 Maya 配置文件失败: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info.Log($"清理 Maya 插件文件失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 清理所有已安装的插件（外部调用）
        /// </summary>
        public static void CleanupAllPlugins()
        {
            // Only Max installs are cleaned through this entry, and any failure is logged rather
            // than thrown.
            CleanupBeforeInstall();
            Logger.Info.Log("插件清理完成");
        }

        /// <summary>
        /// 安装所有插件（外部调用）
        /// </summary>
        public static bool InstallAllPlugins()
        {
            // 重新获取插件列表并安装
            List<int> installArr = new List<int>();
            // Rescans first, so the Ids passed to InstallPlugin match the fresh RenderSoftList.
            string exLineNo = "";
            List<RenderSoftConfig> configs = GetRenderSoftConfigList(ref exLineNo);
            // Logs the scan's progress marker, empty on success, together with the JSON of all
            // entries found.
            Logger.Info.Log("exLineNo: " + exLineNo + JsonConvert.SerializeObject(configs));
            foreach (var config in configs)
            {
                if (!CanUseRenderSoft(config))
                {
                    continue;
                }
                // Scanned entries always have a non-empty PluginFolder because GetPluginFolder
                // never returns empty, so in practice only the CanUseRenderSoft filter removes
                // entries.
                if (!string.IsNullOrEmpty(config.PluginFolder))
                {
                    installArr.Add(config.Id);
                    Logger.Info.Log(config.Id.ToString());
                }
            }
            Logger.Info.Log("ids:");
            // Returns false when any selected install fails. An empty Id list still runs
            // WriteMaxConfig and returns true.
            return InstallPlugin(installArr);
        }

    }
}
