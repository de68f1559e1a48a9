/*
 * Hosts the logged-in video client. The constructor copies stored options into transfer and line
 * settings and subscribes to static task-creation, option and WebSocket events; MainWindow_Closed
 * saves changed transfer flags and removes those subscriptions. Notifications update the current
 * user and refresh the title bar on the UI thread. During task creation, a modal dialog asks for
 * plugin versions and writes them back to the task and its ini file. Closing the application's
 * main window only hides it, and MenuItemHidden hides menu entries by user type.
 */
using GARLEZO.Renders.Services.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using GARLEZO.Video.Views.Wnds;
using GARLEZO.Client.Models.MenuGroups;
using GARLEZO.Basic.Services.Win32API;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Client.Models;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Video.Views.UCs;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Renders.WebItems.Tasks;

namespace GARLEZO.Video
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, GARLEZO.Renders.Services.App.IMainWnd, GARLEZO.Basic.Services.App.IMainWnd
    {
        /// <summary>
        /// Names are lowercase; NoInputVersionPlugin lowercases its argument, so a key such as
        /// "VRay" matches, and that plugin is never offered in the version dialog.
        /// </summary>
        private static HashSet<string> NoInputVersionPluginHashSet = new HashSet<string>(new string[] { "vray", "corona", "arnold", "mentalray",
            "redshift", "mayasoftware", "mayavector", "mayahardware", "mayahardware2", "deadlinec4dclient" });
        /// <summary>
        /// Set by the first first-login advert, so later ones for this window are dropped.
        /// </summary>
        bool isShowFist = false;

        public MainWindow()
        {
            InitializeComponent();

            SolreRa.Shared.Events.WPF.SolreRa.AddCanSystemEvents(this);
            this.titleBar.Logout += this.TitleBar_Logout;
            this.Loaded += this.MainWindow_Loaded;
            this.Closed += MainWindow_Closed;
            this.Closing += this.MainWindow_Closing;
            this.menuGroup.HiddenMenuItemCallback = new MenuItemHidden();
            this.menuGroup.ContentPanel = this.content;

            // The app exits when whichever window is Application.Current.MainWindow closes;
            // MainWindow_Closing and NoCheckLogout depend on this.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            CreateTaskService.PreviewHandleTask -= PreviewHandleTask;
            CreateTaskService.PreviewHandleTask += PreviewHandleTask;
            // Stored options are copied into static settings here. Later Line changes arrive
            // through VideoOptional_PropertyChanged, and MainWindow_Closed writes the hash flags
            // back if they changed in the meantime.
            IpLocker.LineSelector = Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.NormalOptionalItem.Line;
            Optional<GARLEZO.Video.Lib.Services.VideoOptional>.PropertyChanged += VideoOptional_PropertyChanged;
            TransferItemBase.IsUploadBuildHash = Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.NormalOptionalItem.UploadBlockHash;
            TransferItemBase.IsDownloadBuildHash = Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.NormalOptionalItem.DownloadBlockHash;
            TransferItemBase.ChangeTransferOrderCate(Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.NormalOptionalItem.TransferOrderCate);
            // These static events keep a reference to this window until MainWindow_Closed removes
            // the handlers.
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoBalanceChanged += NotifyController_VideoBlanceChanged;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoQuotaChanged += NotifyController_VideoQuotaChanged;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoLevel2Changed += NotifyController_VideoLevel2Changed;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoLevelChanged += NotifyController_VideoLevelChanged;
        }

        private void NotifyController_VideoLevelChanged(object sender, GARLEZO.Client.Services.WebSockets.IVLevelChanged e)
        {
            Application.Current.GetApp().CurrentUser.videolevel = e.VideoLevel;
            // Dispatcher.Invoke runs the refresh on the window's thread and blocks the caller
            // until it finishes.
            this.Dispatcher.Invoke(RefreshMainWnd);
        }

        private void NotifyController_VideoLevel2Changed(object sender, GARLEZO.Client.Services.WebSockets.IVLevel2Changed e)
        {
            Application.Current.GetApp().CurrentUser.videolevel2 = e.VideoLevel2;
            Application.Current.GetApp().CurrentUser.videolevel2type = e.VideoLevel2Type;
            Application.Current.GetApp().CurrentUser.videolevel2begintime = e.VideoLevel2BeginTime;
            Application.Current.GetApp().CurrentUser.videolevel2endtime = e.VideoLevel2EndTime;
            this.Dispatcher.Invoke(RefreshMainWnd);
        }

        private void NotifyController_VideoBlanceChanged(object sender, long e)
        {
            Application.Current.GetApp().CurrentUser.balancevideo = e;
            this.Dispatcher.Invoke(RefreshMainWnd);
        }

        private void NotifyController_VideoQuotaChanged(object sender, GARLEZO.Client.Services.WebSockets.QuotaChangedModel e)
        {
            // Any exception while reading the values or refreshing is swallowed; assignments
            // already made stay in place and the refresh is skipped.
            try
            {
                var user = Application.Current.GetApp().CurrentUser;
                user.VideoQuota = e.VideoQuota.Value;
                // The parent's balance is updated only for a user that has a parent.
                if (user.Parent != null)
                {
                    user.Parent.BalanceVideo = e.ParentVideoBalance.Value;
                }
                this.Dispatcher.Invoke(RefreshMainWnd);
            }
            catch (Exception)
            {
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the application's main window only hides it and cancels the close, so
            // ShutdownMode does not end the app; any other window reaching here closes normally.
            if (this == Application.Current.MainWindow)
            {
                this.Hide();
                e.Cancel = true;
                Application.Current.GetIApp().IsMainWndVisible = false;
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            this.SaveMainWndConfig();
            // TransferItemBase flags can change at runtime; when they differ from the stored
            // options, an edit copy is updated and saved so the next start reads them.
            if (Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.NormalOptionalItem.UploadBlockHash != TransferItemBase.IsUploadBuildHash ||
                Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.NormalOptionalItem.DownloadBlockHash != TransferItemBase.IsDownloadBuildHash)
            {
                var op = Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.CopyEditObject() as GARLEZO.Video.Lib.Services.VideoOptional;
                op.NormalOptionalItem.UploadBlockHash = TransferItemBase.IsUploadBuildHash;
                op.NormalOptionalItem.DownloadBlockHash = TransferItemBase.IsDownloadBuildHash;
                op.SaveToCurrent();
            }
            // Removing the static handlers lets this closed window be collected and stops it
            // reacting to later notifications.
            CreateTaskService.PreviewHandleTask -= PreviewHandleTask;
            Optional<GARLEZO.Video.Lib.Services.VideoOptional>.PropertyChanged -= VideoOptional_PropertyChanged;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoBalanceChanged -= NotifyController_VideoBlanceChanged;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoQuotaChanged -= NotifyController_VideoQuotaChanged;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoLevel2Changed -= NotifyController_VideoLevel2Changed;
            GARLEZO.Client.Services.WebSockets.NotifyController.VideoLevelChanged -= NotifyController_VideoLevelChanged;
        }

        private void VideoOptional_PropertyChanged(object sender, GARLEZO.Basic.Services.Optional.PropertyChangedEventArgs e)
        {
            // Only the Normal group's Line property is mirrored, and its new value is unboxed as
            // an int.
            if (e.EventType == "Normal")
            {
                if (e.PropertyName == "Line")
                {
                    IpLocker.LineSelector = (int)e.PropertyNewValue;
                }
            }
        }

        bool NoInputVersionPlugin(string name)
        {
            return NoInputVersionPluginHashSet.Contains(name.ToLower());
        }

        /// <summary>
        /// Example: Plugins with keys "VRay" and "Forest" prompts only for "Forest". Because
        /// Dispatcher.Invoke is synchronous, the raiser waits until the modal dialog closes and
        /// finds the chosen versions in e.Plugins when the handler returns.
        /// </summary>
        private void PreviewHandleTask(object sender, PluginAddTaskModel e)
        {
            if (e.Plugins != null)
            {
                List<PluginListVM> plugins = new List<PluginListVM>();
                foreach (var pp in e.Plugins)
                {
                    if (!NoInputVersionPlugin(pp.Key))
                    {
                        plugins.Add(new PluginListVM() { Name = pp.Key });
                    }
                }
                if (plugins.Count > 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        PluginVersionSelectorWnd wnd = new PluginVersionSelectorWnd()
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            ListVM = plugins
                        };
                        wnd.ShowDialog();
                        foreach (var vm in wnd.ListVM)
                        {
                            e.Plugins[vm.Name] = vm.Version;
                            // Each chosen version is also written to the Plugins section of
                            // e.IniFile, under the plugin's name.
                            IniApi.WritePrivateProfileString("Plugins", vm.Name, vm.Version, e.IniFile);
                        }
                    });
                }
            }
        }

        private void TitleBar_Logout(object sender, EventArgs e)
        {
            this.Logout();
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The advert service starts with one callback for each display position: normal app
            // adverts and first-login adverts.
            Application.Current.StartAdvertService(new Dictionary<GARLEZO.Renders.WebItems.Kx.ShowPosition,
                Action<GARLEZO.Renders.WebItems.Kx.AdvertModel>>() {
                { GARLEZO.Renders.WebItems.Kx.ShowPosition.AppShow, AdvertShowCallback },
                { GARLEZO.Renders.WebItems.Kx.ShowPosition.LoginFirstTimeShow, AdvertFirstLoginCallback } });
            this.LoadMainWndConfig();
            // Polls every 100 ms off the UI thread until a user is set, because the menu rebuild
            // below runs MenuItemHidden, which reads CurrentUser.Type. If no user is ever set, the
            // menu is never built and the options button stays unhooked.
            await System.Threading.Tasks.Task.Run(() =>
            {
                while (Application.Current.GetApp().CurrentUser == null)
                {
                    System.Threading.Thread.Sleep(100);
                }
            });
            this.menuGroup.RebuildMenuGroup();
            this.titleBar.OptionalBtnClick += this.TitleBar_OptionalBtnClick;
        }

        private void AdvertFirstLoginCallback(GARLEZO.Renders.WebItems.Kx.AdvertModel obj)
        {
            if (isShowFist)
            {
                return;
            }
            isShowFist = true;
            this.Dispatcher.Invoke(() =>
            {
                FirstAdvertWnd.ShowMe(obj);
            });
        }

        private void AdvertShowCallback(GARLEZO.Renders.WebItems.Kx.AdvertModel advert)
        {
            // Invoke returns as soon as the lambda first awaits unfinished work; the rest then
            // continues on the UI thread.
            this.Dispatcher.Invoke(async () =>
            {
                await Application.Current.FillAdvertToPanel(this.gridAdvert, advert);
                this.gridAdvert.Height = advert.Height;
                this.gridAdvert.Visibility = Visibility.Visible;
                // A null CanClose counts as closable. The button's Tag carries the advert id, so
                // AdvertCloseBtn_Click can close the right advert.
                if (advert.CanClose ?? true)
                {
                    var btn = new System.Windows.Controls.Button()
                    {
                        Content = "关闭",
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Style = Application.Current.FindResource("BtnDefault") as Style,
                        Tag = advert.Id
                    };
                    btn.Click += this.AdvertCloseBtn_Click;
                    this.gridAdvert.Children.Add(btn);
                }
                // A non-zero ShowTimeSpan is a display time in milliseconds, after which the
                // advert is hidden and closed; 0 leaves it shown until its button is used.
                if (advert.ShowTimeSpan != 0)
                {
                    await System.Threading.Tasks.Task.Delay((int)advert.ShowTimeSpan);
                    this.gridAdvert.Visibility = Visibility.Collapsed;
                    Application.Current.CloseAdvert(advert.Id);
                }
            });
        }

        private void AdvertCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.gridAdvert.Visibility = Visibility.Collapsed;
            // Tag holds advert.Id, set in AdvertShowCallback.
            Application.Current.CloseAdvert((long)(sender as Button).Tag);
        }

        private void TitleBar_OptionalBtnClick(object sender, EventArgs e)
        {
            this.OptionalShow();
        }

        public void GotoUC(Type type, string param = null)
        {
            this.menuGroup.GotoRechargeUC(type, param);
        }

        public void RefreshMainWnd()
        {
            this.titleBar.RefreshUserInfo();
        }

        /// <summary>
        /// Does nothing when CheckCanLogout returns false.
        /// </summary>
        public void Logout()
        {
            if (Application.Current.GetApp().CheckCanLogout())
            {
                this.NoCheckLogout();
            }
        }

        /// <summary>
        /// Order matters: the login window becomes MainWindow before Close. As a result,
        /// MainWindow_Closing no longer cancels, and ShutdownMode does not end the app when this
        /// window closes.
        /// </summary>
        public void NoCheckLogout()
        {
            GARLEZO.Renders.WebItems.Profiles.LogoutItem.Logout();
            Application.Current.MainWindow = new GARLEZO.Video.Views.Wnds.LoginWnd();
            Application.Current.MainWindow.Show();
            this.Close();
            Application.Current.GetApp().LogoutComplated();
        }

        /// <summary>
        /// Modal and centred on this window; returns only after the options window closes.
        /// </summary>
        public void OptionalShow()
        {
            var optWnd = new GARLEZO.Video.Views.Wnds.OptionalWnd();
            optWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            optWnd.Owner = this;
            optWnd.ShowDialog();
        }

        /// <summary>
        /// Every call opens TaskListUC with the "current" parameter through GotoUC.
        /// </summary>
        public void ShowToTaskListCurrent(int cate = 0)
        {
            this.ShowCurrentTaskList();
        }

        private void titleBar_TaskDataCenterChanged(object sender, EventArgs e)
        {
            var op = Optional<GARLEZO.Video.Lib.Services.VideoOptional>.Current.CopyEditObject() as GARLEZO.Video.Lib.Services.VideoOptional;
            op.NormalOptionalItem.DataCenterSelected = CreateTaskService.DataCenter;
        }

        private void ShowCurrentTaskList()
        {
            this.GotoUC(typeof(TaskListUC), "current");
        }
    }

    /// <summary>
    /// Decides whether a menu item is hidden, matching items by their localized title; true means
    /// hidden.
    /// </summary>
    class MenuItemHidden : IMenuItemModelHiddenCallback
    {
        public bool CalcHidden(MenuItemModel model)
        {
            // The Subuser entry shows only for Sub and User accounts, Recharge is hidden for
            // Corporation and Partner, and every other item is shown. Both checks read
            // CurrentUser, so it must already be set.
            if (model.Title == LanguageS.GetConstText("LeftMenuGroup.Subuser"))
            {
                if (Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.Sub ||
                    Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.User)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (model.Title == LanguageS.GetConstText("LeftMenuGroup.Recharge"))
            {
                if (Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.Corporation ||
                        Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.Partner)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
    }
}
