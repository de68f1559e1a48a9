using GARLEZO.Basic.Models;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GARLEZO.Renders.Services.App
{
    /// <summary>
    /// Once a day, looks up each entry of needCheckList in the registry and sends the ones it finds
    /// to the server together with the machine name and key.
    /// </summary>
    public static class FriendClientSearching
    {
        /// <summary>
        /// Type picks the registry location. 1 is the Uninstall key in the 32-bit view, 2 the same
        /// key in the 64-bit view, 3 a full path under LocalMachine in the 64-bit view, and 4 a
        /// full path under CurrentUser in the 64-bit view. With RegPathStar the last path segment
        /// is matched as a prefix. With PathIsFilename the value read through PathKey is a file,
        /// and its directory is reported.
        /// </summary>
        private static List<FClientChecker> needCheckList = new List<FClientChecker>
        {
            new FClientChecker{Key="聚渲工厂", RegPath="b34156d3-fe5f-5fd2-a095-3f35d6dfc923", RegPathStar=false,Type = 2,VerKey="DisplayVersion",PathKey="DisplayIcon",PathIsFilename=true},
            new FClientChecker{Key="溜云库4", RegPath="溜云库4", RegPathStar=false,Type = 1,VerKey="DisplayVersion",PathKey="InstallLocation",PathIsFilename=false},
            new FClientChecker{Key="赛诚云渲染系统", RegPath="赛诚云渲染系统", Type = 2, RegPathStar=false,VerKey="DisplayVersion",PathKey="DisplayIcon",PathIsFilename=true},
            new FClientChecker{Key="速渲二线效果图", RegPath="SuXuanRender", Type = 1, RegPathStar=true,VerKey="DisplayVersion",PathKey="UninstallString",PathIsFilename=true},
            new FClientChecker{Key="炫云客户端", RegPath="ShineCloudClient", Type = 2, RegPathStar=false, VerKey="DisplayVersion",PathKey="DisplayIcon",PathIsFilename=true},
            new FClientChecker{Key="渲染100", RegPath="XuanRan100", Type = 1, RegPathStar=false, VerKey="DisplayVersion",PathKey="UninstallString",PathIsFilename=true},
            new FClientChecker{Key="嘀嗒云渲染", RegPath="DidaInstaller", Type = 2, RegPathStar=false, VerKey="DisplayVersion",PathKey="DisplayIcon",PathIsFilename=true},
            new FClientChecker{Key="扮家家云渲染", RegPath="CloudRender", Type = 1, RegPathStar=false, VerKey="DisplayVersion",PathKey="UninstallString",PathIsFilename=true},
            new FClientChecker{Key="创意云", RegPath="{11AE440C-AD71-470A-888F-8025AF77E284}_is1", Type = 1, RegPathStar=false, VerKey="DisplayVersion",PathKey="InstallLocation",PathIsFilename=false},
            new FClientChecker{Key="渲酷", RegPath="SOFTWARE\\RenderCool\\Client", Type = 4, RegPathStar=false, VerKey="AppVersion", PathKey="InstallPath",PathIsFilename=false},
            new FClientChecker{Key="Renderbus效果图渲染", RegPath="RenderBus", Type = 1, RegPathStar=true,VerKey="DisplayVersion",PathKey="UninstallString",PathIsFilename=true},
            new FClientChecker{Key="秦渲云", RegPath="{9BF79960-6C8B-4FB8-83B7-069232C2CF6C}_is1", Type = 1, RegPathStar=false,VerKey="DisplayVersion",PathKey="InstallLocation",PathIsFilename=false},
            new FClientChecker{Key="E渲", RegPath="BuildERender", Type = 1, RegPathStar=false,VerKey="DisplayVersion",PathKey="UninstallString",PathIsFilename=true},
            new FClientChecker{Key="超渲", RegPath="csrender", Type = 1, RegPathStar=true,VerKey="DisplayVersion",PathKey="InstallLocation",PathIsFilename=false},
            new FClientChecker{Key="渲云效果图", RegPath="XRenderXGT", Type = 1, RegPathStar=false,VerKey="DisplayVersion",PathKey="installDir",PathIsFilename=false},
        };

        /// <summary>
        /// Stops a second call in the same process from starting another scan. It is set inside the
        /// task, so two calls made very close together can both get past the check.
        /// </summary>
        private static bool thisStartCall = false;
        public static void ToSearching()
        {
            Task.Run(async () =>
            {
                if (thisStartCall) return;
                thisStartCall = true;
                // The write time of this marker file records when the last scan ran. It is what
                // limits the scan to once per calendar day across restarts.
                var tagFilePath = Path.Combine(System.Windows.Application.Current.GetApp().LocalAppData, $"fclast.c");
                if (File.Exists(tagFilePath))
                {
                    // A write time after today's midnight means a scan already ran today. For
                    // example, if the file was touched at 09:00 today and the time is now 15:00,
                    // this returns without scanning.
                    if (File.GetLastWriteTime(tagFilePath) > DateTime.Now.Date)
                    {
                        return;
                    }
                    else
                    {
                        // The stamp is moved to now before the scan runs, so a scan that fails
                        // part way still counts for today.
                        File.SetLastWriteTime(tagFilePath, DateTime.Now);
                    }
                }
                else
                {
                    // Creating the file gives it the current write time, which serves as the first
                    // stamp.
                    File.WriteAllText(tagFilePath, "");
                }


                // Only entries with Status 1 (registry key found) are reported. If none are found,
                // an empty list is still sent.
                var infos = new List<FClientInfoModel>();
                foreach (var item in needCheckList)
                {
                    var itemInfo = InfoRead(item);
                    if (itemInfo.Status == 1)
                    {
                        infos.Add(itemInfo);
                    }
                }

                var app = System.Windows.Application.Current.GetApp();
                var machineInfo = await System.Windows.Application.Current.GetMachineInfoAsync();
                // Web errors are ignored, so a failed report is not retried until the next day's
                // scan.
                new AddFClientItem
                {
                    SendData = new AddFClientModel
                    {
                        Clients = infos,
                        MachineName = machineInfo.Name,
                        MachineKey = machineInfo.Key
                    },
                    IsGnoreWebException = true
                }.Start();
            });
        }

        /// <summary>
        /// Returns Status 0 with empty fields when the base key, the parent key or the subkey is
        /// missing. Otherwise it returns Status 1, even if the version or path values are absent.
        /// </summary>
        private static FClientInfoModel InfoRead(FClientChecker item)
        {
            var rslt = new FClientInfoModel
            {
                Key = item.Key,
                Status = 0,
            };

            string path = "";
            RegistryView rView = RegistryView.Default;
            RegistryHive rHive = RegistryHive.LocalMachine;
            // A Type outside 1 to 4 leaves the path empty.
            switch(item.Type)
            {
                case 1:
                    path = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{item.RegPath}";
                    rView = RegistryView.Registry32;
                    break;
                case 2:
                    path = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{item.RegPath}";
                    rView = RegistryView.Registry64;
                    break;
                case 3:
                    path = item.RegPath;
                    rView = RegistryView.Registry64;
                    break;
                case 4:
                    path = item.RegPath;
                    rView = RegistryView.Registry64;
                    rHive = RegistryHive.CurrentUser;
                    break;
            }

            var local = RegistryKey.OpenBaseKey(rHive, rView);
            if (local == null) return rslt;

            RegistryKey key = null;
            if (item.RegPathStar)
            {
                // Splits the path at its last backslash. For example, "...\Uninstall\RenderBus"
                // gives bPath "...\Uninstall" and kPath "RenderBus". The first subkey whose name
                // starts with kPath is used, in the order the registry returns them.
                var index = path.LastIndexOf('\\');
                var bPath = path.Substring(0, index);
                var kPath = path.Substring(index + 1);

                var outK = local.OpenSubKey(bPath);
                if (outK == null) return rslt;

                var names = outK.GetSubKeyNames();
                var isFind = false;
                foreach (string n in names)
                {
                    if (n.StartsWith(kPath))
                    {
                        key = outK.OpenSubKey(n);
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    return rslt;
                }
            }
            else
            {
                key = local.OpenSubKey(path);
                if (key == null)
                {
                    return rslt;
                }
            }

            // The `as string` casts give null if a value is stored as a non-string type, such as
            // DWORD.
            rslt.Version = key.GetValue(item.VerKey, "") as string;
            rslt.LocalPath = key.GetValue(item.PathKey, "") as string;

            // Uninstall values often quote the executable path, and the quotes must be removed
            // before Path.GetDirectoryName and Directory.Exists will accept it.
            if (rslt.LocalPath.StartsWith("\"") && rslt.LocalPath.EndsWith("\""))
            {
                rslt.LocalPath = rslt.LocalPath.Substring(1, rslt.LocalPath.Length - 2);
            }

            if (item.PathIsFilename && !string.IsNullOrEmpty(rslt.LocalPath))
            {
                rslt.LocalPath = Path.GetDirectoryName(rslt.LocalPath);
            }

            // The install time is taken from the folder's creation time, formatted with the
            // current culture. It stays empty when the folder no longer exists.
            if (Directory.Exists(rslt.LocalPath))
            {
                rslt.InstallDateTime = Directory.GetCreationTime(rslt.LocalPath).ToString();
            }

            rslt.Status = 1;

            return rslt;
        }
    }

    public class FClientInfoModel
    {
        public string Key { get; set; } = string.Empty;
        /// <summary>
        /// Status only marks whether the entry was found. It is not sent to the server.
        /// </summary>
        [JsonIgnore]
        public int Status { get; set; }
        public string LocalPath { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string InstallDateTime { get; set; } = string.Empty;
    }

    class FClientChecker
    {
        public string Key { get; set; } = string.Empty;
        public string RegPath { get; set; } = string.Empty;
        public int Type { get; set; }
        public bool RegPathStar { get; set; }
        public string VerKey { get; set; } = string.Empty;
        public string PathKey { get; set; } = string.Empty;
        public bool PathIsFilename { get; set; } = false;
    }
}
