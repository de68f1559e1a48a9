using GARLEZO.Basic.Models.LocalStorage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GARLEZO.Basic
{
    /// <summary>
    /// What the client keeps on this machine, as JSON files in
    /// %LOCALAPPDATA%\GARLEZO.Client.Video or ...\GARLEZO.Client.Pictures (by the program's name,
    /// as the plugin setup decides its type): login history, the found upgrade, plugin upgrades
    /// and notifications.
    /// </summary>
    public static class LocalStorage
    {
        private const string LoginFile = "login.json";
        private const string UpgradeFile = "upgrade.json";
        private const string PluginUpgradeFile = "plugin_upgrade.conf";
        private const string NotifyFile = "notify.json";

        private static readonly object fileLock = new object();
        private static List<LoginHisModel> loginList;
        private static bool upgradeLoaded;
        private static UpgradeModel upgradeInfo;

        /// <summary>
        /// Log the transfers in detail.
        /// </summary>
        public static bool LogPlus { get; set; }

        /// <summary>
        /// Folder of the store.
        /// </summary>
        private static string Folder
        {
            get
            {
                var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "";
                var type = name.IndexOf("video", StringComparison.OrdinalIgnoreCase) >= 0 ? "Video" : "Pictures";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GARLEZO.Client." + type);
            }
        }

        private static T Read<T>(string file) where T : class
        {
            var path = Path.Combine(Folder, file);
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception)
            {
                // A damaged file counts as empty.
                return null;
            }
        }

        private static void Write(string file, object value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, file), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        #region 登录

        /// <summary>
        /// Remembered logins, the last one first. Changes are kept by SaveLogin.
        /// </summary>
        public static List<LoginHisModel> GetLoginModelList()
        {
            lock (fileLock)
            {
                if (loginList == null)
                {
                    loginList = Read<List<LoginHisModel>>(LoginFile) ?? new List<LoginHisModel>();
                }
                return loginList;
            }
        }

        /// <summary>
        /// The last login, or null.
        /// </summary>
        public static LoginHisModel GetLoginModel()
        {
            return GetLoginModelList().FirstOrDefault();
        }

        public static void SaveLogin()
        {
            lock (fileLock)
            {
                Write(LoginFile, GetLoginModelList());
            }
        }

        /// <summary>
        /// Puts the user first in the login history with the password to remember ("" for none)
        /// and the auto-login choice, keeping what was stored about the user.
        /// </summary>
        public static void LoginComplate(string username, string password, bool auto)
        {
            var list = GetLoginModelList();
            lock (fileLock)
            {
                var login = list.FirstOrDefault(m => m.Username == username) ?? new LoginHisModel { Username = username };
                list.Remove(login);
                login.SetRPassword(password);
                login.Auto = auto;
                list.Insert(0, login);
            }
            SaveLogin();
        }

        #endregion

        #region 升级

        /// <summary>
        /// The client upgrade found last; SaveUpgrade keeps it.
        /// </summary>
        public static UpgradeModel UpgradeInfo
        {
            get
            {
                lock (fileLock)
                {
                    if (!upgradeLoaded)
                    {
                        upgradeInfo = Read<UpgradeModel>(UpgradeFile);
                        upgradeLoaded = true;
                    }
                    return upgradeInfo;
                }
            }
            set
            {
                lock (fileLock)
                {
                    upgradeInfo = value;
                    upgradeLoaded = true;
                }
            }
        }

        public static void SaveUpgrade()
        {
            lock (fileLock)
            {
                Write(UpgradeFile, UpgradeInfo);
            }
        }

        /// <summary>
        /// The installed upgrade of a plugin, or null.
        /// </summary>
        public static UpgradeModel GetPluginUpgradeInfo(string pluginId)
        {
            lock (fileLock)
            {
                var map = Read<Dictionary<string, UpgradeModel>>(PluginUpgradeFile);
                return map != null && map.TryGetValue(pluginId, out var model) ? model : null;
            }
        }

        public static void SavePluginUpgrade(UpgradeModel upgrade)
        {
            lock (fileLock)
            {
                var map = Read<Dictionary<string, UpgradeModel>>(PluginUpgradeFile) ?? new Dictionary<string, UpgradeModel>();
                map[upgrade.PluginId ?? ""] = upgrade;
                Write(PluginUpgradeFile, map);
            }
        }

        #endregion

        #region 通知

        /// <summary>
        /// Told of each notification AddNotify keeps; the clients set it to refresh an open
        /// notification list.
        /// </summary>
        public static Action<NotifyModel> NotifyAdded { get; set; }

        /// <summary>
        /// Keeps the notification under the next free Id, then hands it to NotifyAdded.
        /// </summary>
        public static void AddNotify(NotifyModel notify)
        {
            lock (fileLock)
            {
                var list = Read<List<NotifyModel>>(NotifyFile) ?? new List<NotifyModel>();
                notify.Id = list.Count == 0 ? 1 : list.Max(m => m.Id) + 1;
                list.Add(notify);
                Write(NotifyFile, list);
            }
            NotifyAdded?.Invoke(notify);
        }

        /// <summary>
        /// One page of the notifications, newest first; count gets how many there are in all.
        /// </summary>
        public static List<NotifyModel> GetNotifyesFromPage(uint pageIndex, uint pageSize, ref int count)
        {
            lock (fileLock)
            {
                var list = Read<List<NotifyModel>>(NotifyFile) ?? new List<NotifyModel>();
                count = list.Count;
                return list.OrderByDescending(m => m.AddTime).ThenByDescending(m => m.Id)
                    .Skip((int)(pageIndex * pageSize)).Take((int)pageSize).ToList();
            }
        }

        public static void DelNotify(List<long> ids)
        {
            lock (fileLock)
            {
                var list = Read<List<NotifyModel>>(NotifyFile) ?? new List<NotifyModel>();
                list.RemoveAll(m => ids.Contains(m.Id));
                Write(NotifyFile, list);
            }
        }

        #endregion
    }
}
