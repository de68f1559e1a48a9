using GARLEZO.Basic;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The plugin setup program against stand-in 3ds Max and Maya installs: registry keys in
    /// a Mono registry of the tests' own (MONO_REGISTRY_PATH) and install folders under a temp
    /// folder. The program runs as shipped for kx (kx.PluginAutoSetup.exe: its name gives the
    /// plugin folder "quavera" and the edition), in an app domain whose base folder is the
    /// program's, where the tests call its installer as a host would. Mono keeps the home folder
    /// it started with, so Maya's prefs lie in the real home folder, under a version no real
    /// install has; the 3dsmax.ini and the plugin upgrade record lie in the real local app data
    /// folder. The tests put back what they found there.
    /// </summary>
    [Collection("StandIn")]
    public class PluginSetupTests : IClassFixture<StandInService>, IDisposable
    {
        private const string MayaVersion = "2099";

        private static readonly string TestsDir = Path.GetDirectoryName(typeof(PluginSetupTests).Assembly.Location);

        private static readonly string ProgramDir = Path.Combine(TestsDir, "kx-program");

        private static readonly string RegistryStore = Path.Combine(TestsDir, "mono-registry");

        private readonly StandInService service;
        private readonly string root = Path.Combine(Path.GetTempPath(), "garlezo-plugins-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, string> kept = new Dictionary<string, string>();
        private readonly List<string> made = new List<string>();
        private AppDomain program;
        private static bool prepared;

        /// <summary>
        /// Once, in the tests' own domain (not in the program's, which runs static members of
        /// this class too): an empty registry store, and the program as shipped for kx in a
        /// folder of its own: its files (with the tests', which its domain loads to run the
        /// tests' calls), the exe named kx.PluginAutoSetup.exe, and the plugins it ships
        /// (Plugins\plugin.json and a folder per plugin).
        /// </summary>
        private static void Prepare()
        {
            if (prepared)
            {
                return;
            }
            foreach (var dir in new[] { RegistryStore, ProgramDir })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryStore);
            Directory.CreateDirectory(ProgramDir);
            foreach (var file in Directory.GetFiles(TestsDir).Where(m => m.EndsWith(".dll") || m.EndsWith(".so")))
            {
                File.Copy(file, Path.Combine(ProgramDir, Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(TestsDir, "GARLEZO.Client.PluginAutoSetup.exe"), Path.Combine(ProgramDir, "kx.PluginAutoSetup.exe"));
            Directory.CreateDirectory(Path.Combine(ProgramDir, "Plugins", "max"));
            Directory.CreateDirectory(Path.Combine(ProgramDir, "Plugins", "maya"));
            File.WriteAllText(Path.Combine(ProgramDir, "Plugins", "max", "quavera.ms"), "-- max plugin");
            File.WriteAllText(Path.Combine(ProgramDir, "Plugins", "maya", "quaveraMaya.py"), "# maya plugin");
            File.WriteAllText(Path.Combine(ProgramDir, "Plugins", "plugin.json"), JsonConvert.SerializeObject(new object[]
            {
                new { version = 2.0, folder = "max", maxversions = new[] { 22 }, type = ">=", soft_type = 0 },
                new { version = 1.5, folder = "maya", maxversions = new[] { 2018 }, type = ">=", soft_type = 1 },
            }));
            prepared = true;
        }

        public PluginSetupTests(StandInService service)
        {
            this.service = service;
            Prepare();
            Directory.CreateDirectory(root);
            // The program's start deletes the record.
            Keep(UpgradeRecord);
        }

        public void Dispose()
        {
            if (program != null)
            {
                AppDomain.Unload(program);
            }
            if (Directory.Exists(RegistryStore))
            {
                using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    machine.DeleteSubKeyTree("SOFTWARE\\Autodesk", false);
                }
            }
            foreach (var file in kept)
            {
                if (file.Value == null)
                {
                    File.Delete(file.Key);
                }
                else
                {
                    File.WriteAllText(file.Key, file.Value);
                }
            }
            foreach (var dir in made)
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Starts the program (its start runs the cleanup) in an app domain of its own.
        /// </summary>
        private void StartProgram()
        {
            program = AppDomain.CreateDomain("kx.PluginAutoSetup", null, new AppDomainSetup { ApplicationBase = ProgramDir });
            Assert.Equal(0, program.ExecuteAssembly(Path.Combine(ProgramDir, "kx.PluginAutoSetup.exe")));
            // The tests' calls name the program's assembly, which is kx.PluginAutoSetup.exe here.
            program.DoCallBack(() => AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                new AssemblyName(e.Name).Name == "GARLEZO.Client.PluginAutoSetup" ? Assembly.GetEntryAssembly() : null);
        }

        /// <summary>
        /// Calls the installer in the started program as a host would; the call gives its answer
        /// with Answer (the tests' asserts cannot fail across the domains).
        /// </summary>
        private JToken Call(CrossAppDomainDelegate call)
        {
            program.DoCallBack(call);
            return JToken.Parse((string)program.GetData("answer"));
        }

        private static void Answer(object value)
        {
            AppDomain.CurrentDomain.SetData("answer", JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The program's scan, in the program (its list is rebuilt by the next scan); a scan that
        /// stopped throws what it tells.
        /// </summary>
        private static List<RenderSoftConfig> Scan()
        {
            string line = null;
            var list = PluginMgr.GetRenderSoftConfigList(ref line);
            if (line != "")
            {
                throw new InvalidOperationException(line);
            }
            return list;
        }

        /// <summary>
        /// A scan by name: Mono has one registry for both views, so each install is listed twice.
        /// </summary>
        private static Dictionary<string, RenderSoftConfig> ByName(JToken list)
        {
            return list.ToObject<List<RenderSoftConfig>>().GroupBy(m => m.Name).ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Keeps what a file outside the temp folder holds (or that there is none) to put back.
        /// </summary>
        private void Keep(string path)
        {
            if (!kept.ContainsKey(path))
            {
                kept[path] = File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        /// <summary>
        /// Writes a file outside the temp folder, keeping what was there (and the first folder
        /// made for it) to put back.
        /// </summary>
        private void Put(string path, string text)
        {
            if (!kept.ContainsKey(path))
            {
                Keep(path);
                var dir = Path.GetDirectoryName(path);
                string first = null;
                while (!Directory.Exists(dir))
                {
                    first = dir;
                    dir = Path.GetDirectoryName(dir);
                }
                if (first != null)
                {
                    made.Add(first);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static RegistryKey CreateKey(string name)
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                var key = machine.CreateSubKey(name);
                // The keys must be in the tests' own store before anything is changed in it.
                Assert.True(Directory.Exists(Path.Combine(RegistryStore, "LocalMachine", "software")), "Mono's registry is not the tests' own");
                return key;
            }
        }

        /// <summary>
        /// A stand-in 3ds Max: its folder and its key (SOFTWARE\Autodesk\3dsmax\22.0 for 2020).
        /// </summary>
        private string AddMax(string keyName, string productName)
        {
            var path = Path.Combine(root, productName);
            Directory.CreateDirectory(path);
            using (var key = CreateKey("SOFTWARE\\Autodesk\\3dsmax\\" + keyName))
            {
                key.SetValue("Installdir", path);
                key.SetValue("ProductName", productName);
                key.Flush();
            }
            return path;
        }

        private string AddMaya()
        {
            var path = Path.Combine(root, "Maya" + MayaVersion);
            Directory.CreateDirectory(path);
            using (var key = CreateKey("SOFTWARE\\Autodesk\\maya\\" + MayaVersion + "\\Setup\\InstallPath"))
            {
                key.SetValue("MAYA_INSTALL_LOCATION", path);
                key.Flush();
            }
            return path;
        }

        // Where the program puts the plugin, named as it names it (backslash paths are one
        // folder name here unless MONO_IOMAP=all maps them).
        private static string MaxPluginDir(string max) => Path.Combine(max, @"Scripts\Startup", "quavera", "Pictures");

        private static string MayaPluginDir(string maya) => Path.Combine(maya, @"bin\plug-ins");

        private static string MayaPrefs => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Maya", MayaVersion, "prefs", "pluginPrefs.mel");

        private static string MaxIni => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "3dsMax", "2024 - 64bit", "ENU", "3dsmax.ini");

        private static string UpgradeRecord => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GARLEZO.Client.Pictures", "plugin_upgrade.conf");

        [Fact]
        public void ScanFindsMaxAndMayaWithTheStatusOfTheirMarkerAgainstPluginJson()
        {
            StartProgram();
            AddMax("22.0", "3ds Max 2020");
            var current = AddMax("23.0", "3ds Max 2021");
            var outdated = AddMax("24.0", "3ds Max 2022");
            AddMax("21.0", "3ds Max 2019");
            AddMaya();
            Directory.CreateDirectory(MaxPluginDir(current));
            File.WriteAllText(Path.Combine(MaxPluginDir(current), "quaveraplugin.tt"), "2");
            Directory.CreateDirectory(MaxPluginDir(outdated));
            File.WriteAllText(Path.Combine(MaxPluginDir(outdated), "quaveraplugin.tt"), "1.5");

            var found = ByName(Call(() => Answer(Scan())));

            // 2019 (21) is below the rule ">= 22" of plugin.json.
            Assert.Equal(new[] { "3ds Max 2020", "3ds Max 2021", "3ds Max 2022", "Maya" + MayaVersion }, found.Keys.OrderBy(m => m));
            Assert.Equal(0, found["3ds Max 2020"].Status);
            Assert.Equal(1, found["3ds Max 2021"].Status);
            Assert.Equal(2, found["3ds Max 2022"].Status);
            Assert.Equal(0, found["Maya" + MayaVersion].Status);
            Assert.Equal(RenderSoftType.Maya, found["Maya" + MayaVersion].SoftType);
            Assert.Equal("maya", found["Maya" + MayaVersion].PluginFolder);
        }

        [Fact]
        public void InstallCopiesThePluginWritesTheMarkerTheMaxIniKeysAndMayaAutoloadOnce()
        {
            StartProgram();
            var max = AddMax("22.0", "3ds Max 2020");
            var maya = AddMaya();
            Put(MaxIni, "[MAXScript]\r\nLoadStartupScripts=0\r\n");
            Put(MayaPrefs, "// prefs\n");

            // Each install is listed twice here, so the Maya line is offered twice.
            var answer = Call(() => Answer(new { installed = PluginMgr.InstallPlugin(Scan().Select(m => m.Id).ToList()), after = Scan() }));

            Assert.True((bool)answer["installed"]);
            Assert.Equal("-- max plugin", File.ReadAllText(Path.Combine(MaxPluginDir(max), "quavera.ms")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(MaxPluginDir(max), "quaveraplugin.tt")).Trim());
            Assert.Equal("# maya plugin", File.ReadAllText(Path.Combine(MayaPluginDir(maya), "quaveraMaya.py")));
            Assert.Equal("1.5", File.ReadAllText(Path.Combine(MayaPluginDir(maya), "quaveraplugin.tt")).Trim());
            var ini = File.ReadAllLines(MaxIni);
            Assert.Contains("LoadStartupScripts=1", ini);
            Assert.DoesNotContain("LoadStartupScripts=0", ini);
            Assert.Contains("LegacyFilesCanBeStoredUsingUTF8=1", ini);
            Assert.Contains("SaveFileProperties=1", ini);
            var autoload = "evalDeferred(\"autoLoadPlugin(\\\"\\\", \\\"quaveraMaya.py\\\", \\\"quaveraMaya\\\")\");";
            Assert.Equal(new[] { "// prefs", autoload }, File.ReadAllLines(MayaPrefs));
            Assert.All(ByName(answer["after"]).Values, m => Assert.Equal(1, m.Status));

            // A plugin folder missing from the package copies nothing: the install fails.
            var failed = Call(() =>
            {
                var config = Scan().First(m => m.Name == "3ds Max 2020");
                config.PluginFolder = "missing";
                Answer(new { installed = PluginMgr.InstallPlugin(new List<int> { config.Id }) });
            });
            Assert.False((bool)failed["installed"]);
        }

        [Fact]
        public void UninstallRemovesThePluginAndMarkerAndKeepsOtherMayaPlugins()
        {
            StartProgram();
            var max = AddMax("22.0", "3ds Max 2020");
            var maya = AddMaya();
            Directory.CreateDirectory(MayaPluginDir(maya));
            File.WriteAllText(Path.Combine(MayaPluginDir(maya), "other.py"), "# another plugin");

            var answer = Call(() =>
            {
                var ids = Scan().Select(m => m.Id).ToList();
                Answer(new { installed = PluginMgr.InstallPlugin(ids), between = Scan().ToList(), uninstalled = PluginMgr.UninstallPlugin(ids), after = Scan() });
            });

            Assert.True((bool)answer["installed"]);
            Assert.All(ByName(answer["between"]).Values, m => Assert.Equal(1, m.Status));
            Assert.True((bool)answer["uninstalled"]);
            Assert.Empty(Directory.GetFiles(MaxPluginDir(max)));
            Assert.Equal(new[] { "other.py" }, Directory.GetFiles(MayaPluginDir(maya)).Select(Path.GetFileName));
            Assert.All(ByName(answer["after"]).Values, m => Assert.Equal(0, m.Status));

            // A 3ds Max that never had the plugin has no plugin folder; uninstalling all goes past it.
            AddMax("23.0", "3ds Max 2021");
            var again = Call(() => Answer(new { uninstalled = PluginMgr.UninstallPlugin(Scan().Select(m => m.Id).ToList()) }));
            Assert.True((bool)again["uninstalled"]);
        }

        [Fact]
        public void ProgramRunDeletesTheOldMaxStartupFolderAndThePluginUpgradeRecord()
        {
            var max = AddMax("22.0", "3ds Max 2020");
            var old = Path.Combine(max, "Scripts", "Startup", "quavera");
            var other = Path.Combine(max, "Scripts", "Startup", "otherplugin");
            Directory.CreateDirectory(Path.Combine(old, "Pictures"));
            File.WriteAllText(Path.Combine(old, "Pictures", "old.ms"), "");
            Directory.CreateDirectory(other);
            var data = Path.Combine(root, "share");
            var record = Path.Combine(data, "GARLEZO.Client.Pictures", "plugin_upgrade.conf");
            Directory.CreateDirectory(Path.GetDirectoryName(record));
            File.WriteAllText(record, "{}");
            // The program's start line, in a process whose home and data folders are the test's.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramDir, "kx.PluginAutoSetup.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryStore;
            start.EnvironmentVariables["XDG_DATA_HOME"] = data;
            start.EnvironmentVariables["HOME"] = root;

            string output;
            using (var process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }

            Assert.StartsWith("Picturesf:  kx.PluginAutoSetup.exe", output);
            Assert.False(Directory.Exists(old), output);
            Assert.True(Directory.Exists(other));
            Assert.False(File.Exists(record));
        }

        [Fact]
        public void DownloadAndInstallForOneMaxUnpacksThePackageFromTheServiceAndRecordsTheVersion()
        {
            StartProgram();
            var max = AddMax("22.0", "3ds Max 2020");
            var old = Path.Combine(max, "Scripts", "Startup", "quavera", "Pictures", "old.ms");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "");
            var package = Path.Combine(root, "package");
            Directory.CreateDirectory(Path.Combine(package, "Scripts", "Startup", "quavera", "Pictures"));
            File.WriteAllText(Path.Combine(package, "Scripts", "Startup", "quavera", "Pictures", "quavera.ms"), "-- from the service");
            var zip = Path.Combine(root, "package.zip");
            ZipFile.CreateFromDirectory(package, zip);
            service.Post("stub/plugins", JsonConvert.SerializeObject(new { file = "kx_picture_plugin.zip", base64 = Convert.ToBase64String(File.ReadAllBytes(zip)) }));
            service.Post("stub/versions", @"[
                {""type"":3,""apptype"":2,""software"":""kx.picture.plugin"",""version"":""1.2.0"",""file"":""/plugins/kx_picture_plugin.zip""},
                {""type"":3,""apptype"":2,""software"":""kx.picture.plugin"",""version"":""1.3.0"",""file"":""/plugins/none.zip"",""testmode"":true}]");

            var answer = Call(() =>
            {
                var upgrade = PluginInstaller.GetPluginUpgradeInfoFromServer().GetAwaiter().GetResult();
                var max2020 = Scan().First(m => m.Name == "3ds Max 2020");
                Answer(new
                {
                    result = PluginInstaller.DownloadAndInstallPluginForSingleSoftware(upgrade, max2020).GetAwaiter().GetResult(),
                    saved = LocalStorage.GetPluginUpgradeInfo("kx.picture.plugin"),
                });
            });

            Assert.True((bool)answer["result"]["Success"], (string)answer["result"]["Error"]);
            Assert.Equal("-- from the service", File.ReadAllText(Path.Combine(max, "Scripts", "Startup", "quavera", "Pictures", "quavera.ms")));
            Assert.False(File.Exists(old));
            Assert.Equal("1.2.0", (string)answer["saved"]["NewVersion"]);
            Assert.Equal(service.Host + "plugins/kx_picture_plugin.zip", (string)answer["saved"]["DownloadUrl"]);
        }

        [Fact]
        public void DownloadThatFailsInstallsNothingAndRecordsNoVersion()
        {
            StartProgram();
            var max = AddMax("22.0", "3ds Max 2020");

            var answer = Call(() =>
            {
                var upgrade = new Basic.Services.Upgrade.UpgradeModel { Software = "kx.failing.plugin", Version = new Version(1, 4, 0), File = "/plugins/missing.zip" };
                Answer(new
                {
                    result = PluginInstaller.DownloadAndInstallPluginForSingleSoftware(upgrade, Scan().First()).GetAwaiter().GetResult(),
                    saved = LocalStorage.GetPluginUpgradeInfo("kx.failing.plugin"),
                });
            });

            Assert.False((bool)answer["result"]["Success"]);
            Assert.Equal("下载插件失败", (string)answer["result"]["Error"]);
            Assert.False(Directory.Exists(Path.Combine(max, "Scripts")));
            Assert.Equal(JTokenType.Null, answer["saved"].Type);
        }
    }
}
