/*
 * Runs the WPF application object for the video client. The constructor sets the log names, hooks
 * assembly resolution and registers App_Startup. Startup then makes sure a usable download folder
 * exists, applies the compression and line options, builds the tray icon and starts an upgrade
 * check. After login, LoginComplated restores the user's saved upload and transfer tasks from
 * files under LocalAppData on a background thread. LogoutComplated pauses transfers and saves the
 * per-task completed-file counts. ApiBasic.S_LoginIndex acts as a session counter: logout
 * increments it, and the login restore compares it to a snapshot so it stops working for a session
 * that has already ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.VisualMachine;
using GARLEZO.Basic.Services.Win32API;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Client.Services;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using GARLEZO.WebView.Share;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GARLEZO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IRenderApp
    {
        #region 常量
        private const string AppKey = "GARLEZO.Client.Video";
        private const string GuidX = "2e90732f-d9de-4bbb-b34c-135b095395d0";
        private const bool UseTaskDownloadComplatedCount = true;
        #endregion
        /// <summary>
        /// Cache filled on first call to GetAssemblyName; null means not yet computed.
        /// </summary>
        private string assemblyName;
        /// <summary>
        /// File name inside each user's transfer folder that stores
        /// DownloadFrame.TaskDownloadComplatedFileCount; it is read on login and written on logout.
        /// </summary>
        private const string downloadcomplatejsonsave = "download-complated.jsonsave";

        /// <summary>
        /// Set back to true by the tray "Show" item after the main window is restored.
        /// </summary>
        public bool IsMainWndVisible { get; set; } = true;

        /// <summary>
        /// The log file name is assigned before AppConstructorInit, which sets the log path and
        /// wires up startup; the upgrade client category is set afterwards.
        /// </summary>
        public App()
        {
            SolreRa.Shared.Models.SolreRaConst.LogFileName = "kx.video";
            AppConstructorInit();
            UpgradeService.ClientCategory = 2;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            this.InitUIConfigs();

            var isDownloadDirCancel = false;
            // Repeats until CheckDownloadPath accepts the configured folder. After a rejection,
            // isDownloadDirCancel stays true, so every later pass asks for a new folder even when
            // one is saved.
            while (true)
            {
                // On the first pass the user is asked only when downloading is enabled and no
                // folder is saved yet.
                if ((Optional<VideoOptional>.Current.NormalOptionalItem.IsUsingDownload && string.IsNullOrEmpty(Optional<VideoOptional>.Current.NormalOptionalItem.DownloadDir)) || isDownloadDirCancel)
                {
                    // Edits go through a copy and SaveToCurrent, so Current changes only once the
                    // chosen path is saved.
                    var clone = Optional<VideoOptional>.Current.CopyEditObject();
                    clone.NormalOptionalItem.DownloadDir = this.SelectCanDownloadPath("kxdownload");
                    clone.SaveToCurrent();
                }

                // A null Used7Zip counts as true, so 7-Zip is used unless the option is explicitly
                // false.
                CreateTaskService.ZipCategory = Optional<VideoOptional>.Current.NormalOptionalItem.Used7Zip.GetValueOrDefault(true) ? ZipCategory.Zip7_Default : ZipCategory.DotNetZip;
                CreateTaskService.LineCate = Optional<VideoOptional>.Current.NormalOptionalItem.Line;
                // This check runs on every pass, including when IsUsingDownload is false.
                if (this.CheckDownloadPath(Optional<VideoOptional>.Current.NormalOptionalItem.DownloadDir))
                {
                    break;
                }
                else
                {
                    isDownloadDirCancel = true;
                }
            }

            //创建托盘
            var menu = new ContextMenu().AddItemLanguage("Notify.Show", ShowMainWndMI_Click)
                        .AddItemLanguage("Notify.Logout", LogoutMI_Click).AddItemLanguage("Notify.Optional", OptionalMI_Click)
                        .AddItemLanguage("Notify.Exit", ExitMI_Click);
            // The logged-out menu has only Show and Exit; ChangeNotifyIconRightMenuTo, called on
            // login and logout, switches between this menu and the full one.
            var menuNonLogin = new ContextMenu().AddItemLanguage("Notify.Show", ShowMainWndMI_Click).AddItemLanguage("Notify.Exit", ExitMI_Click);
            // The command passed here brings the main window to the front through
            // MainWndSetActive.
            this.CreateNotifyIcon(menu, menuNonLogin, new SimpleCommand(() =>
            {
                this.MainWndSetActive();
            }), null, new BitmapImage(new Uri("pack://application:,,,/logo-v.ico")), string.Format(LanguageS.GetConstText("App.NotifyTooltipFormat"), LanguageS.GetConstText("App.Name"), LanguageS.GetConstText("Login.LoginTitle"), LanguageS.GetConstText("App.ClientType")), IRenderAppEx.HighOptionalMI_Click, "高级设置");
            this.UsingThemeService();
            // The cache folder and 7-Zip thread count are copied from the options once, here at
            // startup.
            CreateTaskService.ZipFileCacheDir = Optional<VideoOptional>.Current.NormalOptionalItem.ZipCacheDir;
            GARLEZO.Basic.Services.Zip.SeventZipExeFile.SevenZipThread = Optional<VideoOptional>.Current.NormalOptionalItem.SevenZipThread;
            // Starts before the login: the login window re-checks through ShowMustUpgrade (code 33).
            this.CheckUpgrade(false);
        }


        /// <summary>
        /// Requires MainWindow to implement IMainWnd; otherwise the "as" cast yields null and the
        /// call throws.
        /// </summary>
        private void LogoutMI_Click(object sender, RoutedEventArgs e)
        {
            (MainWindow as GARLEZO.Renders.Services.App.IMainWnd).Logout();
        }
        private void OptionalMI_Click(object sender, RoutedEventArgs e)
        {
            (MainWindow as GARLEZO.Renders.Services.App.IMainWnd).OptionalShow();
        }
        private void ExitMI_Click(object sender, RoutedEventArgs e)
        {
            this.ShutdownApp();
        }
        /// <summary>
        /// Show alone does not restore a minimized window, so the state is reset to Normal before
        /// Activate.
        /// </summary>
        private void ShowMainWndMI_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Show();
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.WindowState = WindowState.Normal;
            }
            MainWindow.Activate();
            this.IsMainWndVisible = true;
        }




        public int GetClientType()
        {
            return GARLEZO.Basic.Models.ClientType.Video;
        }

        public void CheckUpgrade(bool isNoTipIgnore)
        {
            UpgradeS<UpgradeWnd>.CheckUpgrade(isNoTipIgnore);
        }

        public string GetUserName()
        {
            // Returns null while no user is logged in.
            return CurrentUser?.Username;
        }

        /// <summary>
        /// Returns long.MinValue when nobody is logged in. For the listed reseller-style types with
        /// videolevel2 == 0, and for the default case, a negative general balance is clamped to 0
        /// before it is added. Example: balancevideo 100 with balance -5 gives 100, and with
        /// balance 20 gives 120. When videolevel2 is not 0, only balancevideo counts. D9_Video
        /// users get VideoQuota instead.
        /// </summary>
        public long GetBlance()
        {
            if (CurrentUser == null)
            {
                return long.MinValue;
            }
            switch (CurrentUser.Type)
            {
                case UserType.DL_Big4:
                case UserType.DL_Big3:
                case UserType.DL_Big2:
                case UserType.Pds:
                case UserType.NonUploadBandwidth:
                    if (CurrentUser.videolevel2 == 0)
                    {
                        return CurrentUser.balancevideo + (CurrentUser.balance >= 0 ? CurrentUser.balance : 0);
                    }
                    else
                    {
                        return CurrentUser.balancevideo;
                    }
                case UserType.D9_Video:
                    {
                        return CurrentUser.VideoQuota;
                    }
                default:
                    return CurrentUser.balancevideo + (CurrentUser.balance >= 0 ? CurrentUser.balance : 0);
            }
        }

        public string GetLevel()
        {
            // Returns an empty string while logged out, so callers never see null.
            return CurrentUser == null ? String.Empty : UserCenterUC.GetVideoLevel(CurrentUser);
        }

        public bool IsLoginned { get; set; }
        public string LocalAppData { get; private set; }

        public UserInfoModel CurrentUser { get; set; }

        /// <summary>
        /// Assigned only through UpdateUserModel.
        /// </summary>
        public JObject UserModel { get; private set; }

        public JObject ClientModel { get; set; }

        public bool IsSandBox { get; internal set; }
        public bool IsNoUpgrade { get; internal set; }
        public bool IsNoAdvertisement { get; set; }
        public Action<List<GARLEZO.Renders.Models.Tasks.PluginAddTaskModel>> AddTask { get; set; }
        public int WebViewStatus { get; set; }

        public string MachineKey { get; set; }
        public bool IsRealPwdModel { get; set; }
        public bool FirstStartup { get; set; }

        /// <summary>
        /// Any exception is logged and swallowed. If an earlier step throws, App_Startup is never
        /// attached to Startup.
        /// </summary>
        private void AppConstructorInit()
        {
            SolreRa.Shared.Models.SolreRaConst.LogPath = @"%temp%\kx.client\logs";
            try
            {
                this.InitComViews();
                GARLEZO.WebView.Share.WebView.AppendParamter = ApiBasicItemChooseIpEx.testservertoken;
                // The resolver is registered in the constructor, before Startup runs, so assembly
                // loads during startup can already use it.
                AppDomain.CurrentDomain.AssemblyResolve += GARLEZO.WebView.Share.WebView.CurrentDomainAssemblyResolve;
                this.InitEx();
                this.Startup += App_Startup;
            }
            catch (Exception ex)
            {
                Logger.Error.Log(ex.ToString());
            }
        }



        /// <summary>
        /// Writes each pair into the [config] section of plugin.ini under LocalAppData; existing
        /// keys are overwritten and others are left as they are. LocalAppData must already be set
        /// through SetLocalAppData.
        /// </summary>
        public void UpdatePluginIni(Dictionary<string, string> config)
        {
            var cfg = Path.Combine(LocalAppData, "plugin.ini");
            foreach (var item in config)
            {
                IniApi.WritePrivateProfileString("config", item.Key, item.Value, cfg);
            }
        }



        /// <summary>
        /// 登录成功事件
        /// </summary>
        public async void LoginComplated(Dictionary<string, string> config)
        {
            // Because the method is async void, the exception rethrown from the background restore
            // is not returned to the caller; it surfaces on the synchronization context instead.
            IsLoginned = true;
            TransferItem.IsAllPausing = false;
            // Snapshot of the session counter. LogoutComplated increments S_LoginIndex, so each
            // comparison below ends the restore once this session has been logged out.
            var loginindex = ApiBasic.S_LoginIndex;
            TransferItemBase.LoginCompleted();
            this.ChangeNotifyIconRightMenuTo();
            Logger.Info.Log("登录成功");

            // CurrentUser may be assigned after this call, so the loop polls every 10 ms with no
            // timeout.
            while (this.CurrentUser == null)
            {
                await Task.Delay(10);
            }
            var user = this.CurrentUser;
            Logger.Info.LogFormat("{0}[{1}]", new LoggerArgs(new object[] { user.Username, user.Id }));

            // File scanning and task rebuilding run on a pool thread to keep the UI responsive.
            await Task.Run(() =>
            {
                try
                {
                    this.UpdatePluginIni(config);
                    var thisUserUploadFolder = Path.Combine(LocalAppData, "UploadTask", user.Username);
                    if (Directory.Exists(thisUserUploadFolder))
                    {
                        var files = Directory.GetFiles(thisUserUploadFolder);
                        foreach (var file in files)
                        {
                            // Checked before each file, so a logout during a long scan stops
                            // restoring at the next file.
                            if (loginindex != ApiBasic.S_LoginIndex)
                            {
                                return;
                            }
                            UploadConfig uploadconfig = null;
                            using (var SR = new StreamReader(file))
                            {
                                // A config that deserializes to null is skipped but left on disk.
                                uploadconfig = this.JsonDeserialize<UploadConfig>(SR.ReadToEnd());
                                if (uploadconfig == null)
                                {
                                    continue;
                                }
                            }

                            // Stale configs are deleted when the source file is gone or there are
                            // no task ids; the rest resume as upload items right away.
                            if (!File.Exists(uploadconfig.Path) || uploadconfig.TaskId == null || uploadconfig.TaskId.Count == 0)
                            {
                                File.Delete(file);
                            }
                            else
                            {
                                var t = new UploadFileItem(uploadconfig);
                                t.Start();
                            }
                        }
                    }

                    var thisUserTransferFolder = Path.Combine(LocalAppData, GARLEZO.Renders.Services.App.ConstText.Folder_TransferDirName, user.Username);
                    if (Directory.Exists(thisUserTransferFolder))
                    {
                        var jsonmap = Path.Combine(thisUserTransferFolder, downloadcomplatejsonsave);
                        if (File.Exists(jsonmap))
                        {
                            try
                            {
                                // Read errors are ignored. A missing or null result becomes an
                                // empty dictionary, but if the file does not exist the previous
                                // in-memory map is kept.
                                DownloadFrame.TaskDownloadComplatedFileCount = JsonConvert.DeserializeObject<Dictionary<long, int>>(File.ReadAllText(jsonmap));
                            }
                            catch (Exception)
                            {
                            }
                            if (DownloadFrame.TaskDownloadComplatedFileCount == null)
                            {
                                DownloadFrame.TaskDownloadComplatedFileCount = new Dictionary<long, int>();
                            }
                        }


                        // Searches subfolders too, so task configs nested under the user folder
                        // are also rebuilt.
                        var files = Directory.GetFiles(thisUserTransferFolder, "*.json", SearchOption.AllDirectories);
                        foreach (var file in files)
                        {
                            if (loginindex != ApiBasic.S_LoginIndex)
                            {
                                return;
                            }
                            if (file != null)
                            {
                                // The login index is passed so each rebuilt item is tied to this
                                // session.
                                TransferItemBase.BuildFromConfigFile(file, loginindex);
                            }
                        }

                        // Starts the transfers only after every config has been built, and only
                        // when the user's transfer folder exists.
                        TransferItemBase.AllStart();
                    }
                }
                catch (Exception e)
                {
                    Logger.Crash.LogFastV("new crash:", e.ToString());
                    throw;
                }

            });

            // Checked again after the background work, because a logout may have happened while it
            // ran.
            if (loginindex != ApiBasic.S_LoginIndex)
            {
                return;
            }
            ControllerBasic.BeginClient(new Dictionary<string, string>
            {
                ["username"] = user.Username,
                ["userid"] = user.Id.ToString(),
                ["appversion"] = this.GetCurrentVersion().ToString()
            });
            // Queued tasks are added only after the client session has begun.
            this.DoAddTask();
            // A marker file mirrors ApiBasic.UsedSystemProxy: it is created when the flag is true
            // and removed when it is false. I/O errors are ignored.
            var usedProxyFile = Path.Combine(LocalAppData, "usedproxy");
            try
            {
                if (ApiBasic.UsedSystemProxy)
                {
                    if (!File.Exists(usedProxyFile))
                    {
                        File.WriteAllText(usedProxyFile, "");
                    }
                }
                else
                {
                    if (File.Exists(usedProxyFile))
                    {
                        File.Delete(usedProxyFile);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates the folder under LocalAppData when it is missing and returns its full path
        /// either way.
        /// </summary>
        private string BuildAppDataFolder(string foldername)
        {
            var dir = Path.Combine(LocalAppData, foldername);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }


        private static void Checked_Complated(object sender, CheckedStatus e)
        {
            // Any status other than NonVM shows the message on a pool thread. It then blocks the
            // calling thread for 3 seconds and shuts the app down through the dispatcher.
            if (e != CheckedStatus.NonVM)
            {
                Logger.Info.LogFormat("VM中启动:{0}", new LoggerArgs(new object[] { e }));
                Task.Run(() => { MessageBox.Show(LanguageS.GetConstText("App.VmUsed")); });
                Thread.Sleep(3000);
                Current.Dispatcher.Invoke(() => { Current.Shutdown(); });
            }
        }

        private string GetAssemblyName()
        {
            // Lazy cache without locking; concurrent first calls only compute the same value
            // twice.
            if (assemblyName == null)
            {
                assemblyName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            }
            return assemblyName;
        }






        /// <summary>
        /// 退出登录完成
        /// </summary>
        public async void LogoutComplated()
        {
            // The menu switch and the counter increment come first, so an in-flight LoginComplated
            // sees the index change and stops.
            IsLoginned = false;
            this.ChangeNotifyIconRightMenuTo();
            ApiBasic.S_LoginIndex++;
            ApiBasic.S_LoginnedUserName = null;
            // The map path must be built before CurrentUser is cleared. With no user it stays
            // null, Path.GetDirectoryName(null) returns null and Directory.Exists(null) is false,
            // so the save below is skipped.
            string complatedMapFile = null;
            if (CurrentUser != null)
            {
                complatedMapFile = Path.Combine(LocalAppData, GARLEZO.Renders.Services.App.ConstText.Folder_TransferDirName, CurrentUser.Username, downloadcomplatejsonsave);
            }
            CurrentUser = null;
            UpdateUserModel(null);

            // TransferItem is paused on a pool thread and awaited; TransferItemBase is paused
            // afterwards on the current thread.
            await Task.Run(TransferItem.LogoutToPaused);
            TransferItemBase.LogoutToPaused();


            if (Directory.Exists(Path.GetDirectoryName(complatedMapFile)))
            {
                try
                {
                    // The counts are saved only after both pauses, and write errors are ignored.
                    File.WriteAllText(complatedMapFile, JsonConvert.SerializeObject(DownloadFrame.TaskDownloadComplatedFileCount));
                }
                catch (Exception)
                {
                }
            }
            Logger.Info.Log("退出登录");
        }

        public string PacketLogs()
        {
            return IAppEx.PacketLogs();
        }

        public bool CheckCanLogout(string tip = null)
        {
            bool? isComplated = null;
            // While any transfer is listed, the caller's tip is replaced by a warning about
            // interrupting transfers; otherwise the caller's tip or the default exit question is
            // used.
            tip = TransferItemBase.TransferItemList.Count == 0 ? tip : "您还有正在传输的内容，退出将中断传输，是否确认退出？";
            this.ShowMsg(tip ?? "确定要退出应用程序吗？", "", new List<MsgHandler>
            {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"),
                    () =>
                    {
                        isComplated = true;
                    }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"),
                    () =>
                    {
                        isComplated = false;
                    })
            });
            // Blocks the calling thread, polling every 100 ms, until one of the two handlers sets
            // the result.
            while (isComplated == null)
            {
                Thread.Sleep(100);
            }
            if (!isComplated.Value)
            {
                // After Cancel the main window gets focus back; after OK nothing is refocused.
                MainWindow?.Focus();
            }
            return isComplated.Value;
        }

        /// <summary>
        /// 更新用户模型
        /// </summary>
        /// <param name="resultData"></param>
        public void UpdateUserModel(string resultData)
        {

            // Null clears the model, which is what logout relies on.
            if (resultData == null)
            {
                this.UserModel = null;
            }
            else
            {
                // JObject.Parse throws on invalid JSON or a root that is not an object. If "data"
                // is missing or is not an object, the previous UserModel is kept.
                var jObject = JObject.Parse(resultData);
                if (jObject.ContainsKey("data"))
                {
                    var model = jObject.GetValue("data");
                    if (model.Type == JTokenType.Object)
                    {
                        UserModel = (JObject)model;
                    }
                }
            }
        }

        /// <summary>
        /// The only place LocalAppData is assigned; the plugin.ini, task and marker-file paths all
        /// depend on it.
        /// </summary>
        private void SetLocalAppData(string path)
        {
            LocalAppData = path;
        }
    }
}
