using GARLEZO.Basic;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Basic.Services.Win32API;
using GARLEZO.Basic.Services.XEnum;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Client.Services;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GARLEZO.Pictures
{
    /// <summary>
    /// The picture client: one instance, its settings (PictureOptional) with a usable download
    /// folder, the tray icon, then the login window (StartupUri) and after it the main window.
    /// </summary>
    public partial class App : Application, IRenderApp
    {
        #region 常量
        private const string AppKey = "GARLEZO.Client.Pictures";
        private const string GuidX = "2e90732f-d9de-4bbb-b34c-135b095395d0";
        #endregion
        private const string downloadcomplatejsonsave = "download-complated.jsonsave";

        public App()
        {
            SolreRa.Shared.Models.SolreRaConst.LogFileName = "kx.pic";
            SolreRa.Shared.Models.SolreRaConst.LogPath = @"%temp%\kx.client\logs";
            // The version list of the picture client (type 1, as the uninstaller asks for it).
            UpgradeService.ClientCategory = ClientType.Picture;
            LocalAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppKey);
            Directory.CreateDirectory(LocalAppData);
            this.InitComViews();
            this.Startup += App_Startup;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // The uninstaller checks this mutex; a second start ends at once.
            if (!this.TakeSingleton(AppKey, GuidX))
            {
                Logger.Info.LogV("picture client already running");
                this.Shutdown();
                return;
            }
            this.InitUIConfigs();

            var isDownloadDirCancel = false;
            // Repeats until the download folder passes CheckDownloadPath; after a failed check
            // the user is asked for another folder.
            while (true)
            {
                if (string.IsNullOrEmpty(Optional<PictureOptional>.Current.NormalOptional.DownloadDir) || isDownloadDirCancel)
                {
                    var clone = Optional<PictureOptional>.Current.CopyEditObject();
                    clone.NormalOptional.DownloadDir = this.SelectCanDownloadPath("kxdownload");
                    clone.SaveToCurrent();
                }
                if (this.CheckDownloadPath(Optional<PictureOptional>.Current.NormalOptional.DownloadDir))
                {
                    break;
                }
                isDownloadDirCancel = true;
            }

            //创建托盘
            var menu = new ContextMenu().AddItemLanguage("Notify.Show", ShowMainWndMI_Click)
                        .AddItemLanguage("Notify.Logout", LogoutMI_Click).AddItemLanguage("Notify.Exit", ExitMI_Click);
            var menuNonLogin = new ContextMenu().AddItemLanguage("Notify.Show", ShowMainWndMI_Click).AddItemLanguage("Notify.Exit", ExitMI_Click);
            this.CreateNotifyIcon(menu, menuNonLogin, new SimpleCommand(() =>
            {
                this.MainWndSetActive();
            }), null, new BitmapImage(new Uri("pack://application:,,,/logo-p.ico")), string.Format(LanguageS.GetConstText("App.NotifyTooltipFormat"), LanguageS.GetConstText("App.Name"), LanguageS.GetConstText("Login.LoginTitle"), LanguageS.GetConstText("App.ClientType")), IRenderAppEx.HighOptionalMI_Click, "高级设置");
            this.UsingThemeService();
        }

        private void LogoutMI_Click(object sender, RoutedEventArgs e)
        {
            (MainWindow as GARLEZO.Basic.Services.App.IMainWnd)?.Logout();
        }

        private void ExitMI_Click(object sender, RoutedEventArgs e)
        {
            this.ShutdownApp();
        }

        private void ShowMainWndMI_Click(object sender, RoutedEventArgs e)
        {
            this.MainWndSetActive();
        }

        public int GetClientType()
        {
            return ClientType.Picture;
        }

        public void CheckUpgrade(bool isNoTipIgnore)
        {
            UpgradeS<UpgradeWnd>.CheckUpgrade(isNoTipIgnore);
        }

        public string GetUserName()
        {
            return CurrentUser?.Username;
        }

        /// <summary>
        /// The picture balance plus the general balance (a negative general balance counts as 0);
        /// long.MinValue when no user is logged in.
        /// </summary>
        public long GetBlance()
        {
            if (CurrentUser == null)
            {
                return long.MinValue;
            }
            return CurrentUser.balancepicture + (CurrentUser.balance >= 0 ? CurrentUser.balance : 0);
        }

        public string GetLevel()
        {
            return CurrentUser == null ? String.Empty : UserCenterUC.GetPictureLevel(CurrentUser);
        }

        public bool IsLoginned { get; set; }
        public string LocalAppData { get; private set; }
        public UserInfoModel CurrentUser { get; set; }
        public JObject UserModel { get; private set; }
        public JObject ClientModel { get; set; }
        public bool IsSandBox { get; private set; }
        public bool IsTestMode { get; private set; }
        public bool IsNoUpgrade { get; private set; }
        public bool IsNoAdvertisement { get; set; }
        public bool IsMainWndVisible { get; set; } = true;
        public Action<List<PluginAddTaskModel>> AddTask { get; set; }
        public int WebViewStatus { get; set; }
        public CefCheckStatus CefStatus { get; set; }
        public string MachineKey { get; set; }
        public bool IsRealPwdModel { get; private set; }
        public bool FirstStartup { get; set; }

        public void UpdatePluginIni(Dictionary<string, string> config)
        {
            var cfg = Path.Combine(LocalAppData, "plugin.ini");
            foreach (var item in config)
            {
                IniApi.WritePrivateProfileString("config", item.Key, item.Value, cfg);
            }
        }

        /// <summary>
        /// 登录成功事件: the user's saved transfers are taken up again and the service's pushes
        /// are received.
        /// </summary>
        public async void LoginComplated(Dictionary<string, string> config)
        {
            IsLoginned = true;
            TransferItem.IsAllPausing = false;
            // A logout during the restore changes the login index, and the restore stops.
            var loginindex = ApiBasic.S_LoginIndex;
            TransferItemBase.LoginCompleted();
            this.ChangeNotifyIconRightMenuTo();
            Logger.Info.Log("登录成功");

            // The title bar sets CurrentUser when the user's details arrive.
            while (this.CurrentUser == null)
            {
                await Task.Delay(10);
            }
            var user = this.CurrentUser;

            await Task.Run(() =>
            {
                this.UpdatePluginIni(config);
                var thisUserTransferFolder = Path.Combine(LocalAppData, ConstText.Folder_TransferDirName, user.Username);
                if (!Directory.Exists(thisUserTransferFolder))
                {
                    return;
                }
                var jsonmap = Path.Combine(thisUserTransferFolder, downloadcomplatejsonsave);
                if (File.Exists(jsonmap))
                {
                    try
                    {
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
                foreach (var file in Directory.GetFiles(thisUserTransferFolder, "*.json", SearchOption.AllDirectories))
                {
                    if (loginindex != ApiBasic.S_LoginIndex)
                    {
                        return;
                    }
                    TransferItemBase.BuildFromConfigFile(file, loginindex);
                }
                TransferItemBase.AllStart();
            });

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
        }

        /// <summary>
        /// 退出登录完成
        /// </summary>
        public async void LogoutComplated()
        {
            IsLoginned = false;
            this.ChangeNotifyIconRightMenuTo();
            ApiBasic.S_LoginIndex++;
            ApiBasic.S_LoginnedUserName = null;
            string complatedMapFile = null;
            if (CurrentUser != null)
            {
                complatedMapFile = Path.Combine(LocalAppData, ConstText.Folder_TransferDirName, CurrentUser.Username, downloadcomplatejsonsave);
            }
            CurrentUser = null;
            UpdateUserModel(null);

            await Task.Run(TransferItem.LogoutToPaused);
            TransferItemBase.LogoutToPaused();

            if (complatedMapFile != null && Directory.Exists(Path.GetDirectoryName(complatedMapFile)))
            {
                try
                {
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
            tip = TransferItemBase.TransferItemList.Count == 0 ? tip : "您还有正在传输的内容，退出将中断传输，是否确认退出？";
            this.ShowMsg(tip ?? "确定要退出应用程序吗？", "", new List<MsgHandler>
            {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () => { isComplated = true; }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), () => { isComplated = false; })
            });
            while (isComplated == null)
            {
                Thread.Sleep(100);
            }
            if (!isComplated.Value)
            {
                MainWindow?.Focus();
            }
            return isComplated.Value;
        }

        /// <summary>
        /// 更新用户模型: null clears it; a reply with an object under "data" replaces it.
        /// </summary>
        public void UpdateUserModel(string resultData)
        {
            if (resultData == null)
            {
                this.UserModel = null;
                return;
            }
            var jObject = JObject.Parse(resultData);
            if (jObject.ContainsKey("data") && jObject.GetValue("data").Type == JTokenType.Object)
            {
                UserModel = (JObject)jObject.GetValue("data");
            }
        }
    }
}
