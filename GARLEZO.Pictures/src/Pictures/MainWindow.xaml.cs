using GARLEZO.Basic.Services.Extends;
using GARLEZO.Pictures.Views.UCs;
using GARLEZO.Pictures.Views.Wnds;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Client.Models.MenuGroups;
using GARLEZO.Client.Services.WebSockets;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace GARLEZO.Pictures
{
    /// <summary>
    /// Main window of the picture client: the title bar (which loads the user) and the left menu
    /// with the task list ("current" on start), the transfer list and the version configs.
    /// </summary>
    public partial class MainWindow : Window, GARLEZO.Renders.Services.App.IMainWnd, GARLEZO.Basic.Services.App.IMainWnd
    {
        public MainWindow()
        {
            InitializeComponent();
            this.menuGroup.ContentPanel = this.content;
            this.menuGroup.HiddenMenuItemCallback = new MenuItemHidden();
            foreach (var item in this.menuGroup.MenuGroupList.SelectMany(m => m.Children).OfType<MenuItem2ClickEventModel>().Where(m => m.Name == "miJoinCompany"))
            {
                item.ClickEvent = () => new GARLEZO.Client.Views.Companys.JoinCompanyWnd() { Owner = this }.ShowDialog();
            }
            this.titleBar.Logout += (s, e) => this.Logout();
            this.titleBar.OptionalBtnClick += (s, e) => this.OptionalShow();
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
            this.Closed += MainWindow_Closed;
            // The process ends with the main window; a logout makes the login window the main
            // window before this one closes.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Static events: MainWindow_Closed removes them.
            NotifyController.PictureBalanceChanged += NotifyController_PictureBalanceChanged;
            NotifyController.PictureQuotaChanged += NotifyController_PictureQuotaChanged;
            NotifyController.PictureLevel2Changed += NotifyController_PictureLevel2Changed;
            NotifyController.PictureLevelChanged += NotifyController_PictureLevelChanged;
        }

        private void NotifyController_PictureLevelChanged(object sender, IPLevelChanged e)
        {
            Application.Current.GetApp().CurrentUser.picturelevel = e.PictureLevel;
            this.Dispatcher.Invoke(RefreshMainWnd);
        }

        private void NotifyController_PictureLevel2Changed(object sender, IPLevel2Changed e)
        {
            Application.Current.GetApp().CurrentUser.picturelevel2 = e.PictureLevel2;
            Application.Current.GetApp().CurrentUser.picturelevel2type = e.PictureLevel2Type;
            Application.Current.GetApp().CurrentUser.picturelevel2begintime = e.PictureLevel2BeginTime;
            Application.Current.GetApp().CurrentUser.picturelevel2endtime = e.PictureLevel2EndTime;
            this.Dispatcher.Invoke(RefreshMainWnd);
        }

        private void NotifyController_PictureBalanceChanged(object sender, long e)
        {
            Application.Current.GetApp().CurrentUser.balancepicture = e;
            this.Dispatcher.Invoke(RefreshMainWnd);
        }

        private void NotifyController_PictureQuotaChanged(object sender, QuotaChangedModel e)
        {
            // As in the video client: a missing quota or parent balance skips the refresh.
            try
            {
                var user = Application.Current.GetApp().CurrentUser;
                user.PictureQuota = e.PictureQuota.Value;
                if (user.Parent != null)
                {
                    user.Parent.BalancePicture = e.ParentPictureBalance.Value;
                }
                this.Dispatcher.Invoke(RefreshMainWnd);
            }
            catch (Exception)
            {
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            NotifyController.PictureBalanceChanged -= NotifyController_PictureBalanceChanged;
            NotifyController.PictureQuotaChanged -= NotifyController_PictureQuotaChanged;
            NotifyController.PictureLevel2Changed -= NotifyController_PictureLevel2Changed;
            NotifyController.PictureLevelChanged -= NotifyController_PictureLevelChanged;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The screens need the user, which the title bar loads.
            while (Application.Current.GetApp().CurrentUser == null)
            {
                await Task.Delay(100);
            }
            this.menuGroup.RebuildMenuGroup();
            this.ShowToTaskListCurrent();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing only hides the window while it is the main window (the tray icon shows it
            // again).
            if (this == Application.Current.MainWindow)
            {
                this.Hide();
                e.Cancel = true;
                Application.Current.GetIApp().IsMainWndVisible = false;
            }
        }

        public void GotoUC(Type type, string param = null)
        {
            this.menuGroup.GotoRechargeUC(type, param);
        }

        public void ShowToTaskListCurrent(int cate = 0)
        {
            this.GotoUC(typeof(TaskListUC), "current");
        }

        public void RefreshMainWnd()
        {
            this.titleBar.RefreshUserInfo();
        }

        public void Logout()
        {
            if (Application.Current.GetApp().CheckCanLogout())
            {
                this.NoCheckLogout();
            }
        }

        public void NoCheckLogout()
        {
            LogoutItem.Logout();
            Application.Current.MainWindow = new LoginWnd();
            Application.Current.MainWindow.Show();
            this.Close();
            Application.Current.GetApp().LogoutComplated();
        }

        /// <summary>
        /// The client's settings window (高级设置).
        /// </summary>
        public void OptionalShow()
        {
            IRenderAppEx.HighOptionalMI_Click(this, null);
        }
    }
}
