using GARLEZO.Basic;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Services;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using SolreRa.Shared.Recorder;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// Login of the picture client (LoginUsrPwdUC and LoginItem); a successful login opens the
    /// main window.
    /// </summary>
    public partial class LoginWnd : Window, ILoginWnd
    {
        /// <summary>
        /// False once any LoginWnd has loaded in the process (a later one follows a logout).
        /// </summary>
        private static bool first = true;

        bool isLoginning = false;
        bool autologin = false;
        bool remindpwd = false;
        LoginItem CurrentLoginItem;

        public LoginWnd()
        {
            InitializeComponent();
            this.Loaded += LoginWnd_Loaded;
        }

        private async void LoginWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (first == false)
            {
                // After a logout the transfers of the old login pause and leave the list first.
                form.IsEnabled = false;
                while (TransferItemBase.TransferItemList.Count > 0)
                    await Task.Delay(200);
                form.IsEnabled = true;
            }
            login.Init(first, chkProxy);
            first = false;
            if (Application.Current.GetApp().IsRealPwdModel)
            {
                rpwdTip.Text = "真实密码模式";
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // A second click while signing in cancels the attempt.
            if (isLoginning)
            {
                CurrentLoginItem.IsCancel = true;
                UnlockControls();
                return;
            }
            if (string.IsNullOrEmpty(login.GetUsername()))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Login.UsernameCannotBeEmpty"));
                login.UsernameFocus();
                return;
            }
            var usrpwd = login.GetPassword();
            if (string.IsNullOrEmpty(usrpwd))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Login.PasswordCannotBeEmpty"));
                login.PasswordFocus();
                return;
            }

            var loginItem = CurrentLoginItem = new LoginItem();
            LockControls();
            loginItem.SendData = new LoginModel()
            {
                Username = login.GetUsername(),
                Password = usrpwd,
                IsHashedPassword = Application.Current.GetApp().IsRealPwdModel ? "1" : null
            };
            if (await loginItem.WaitIfCondition() != LoginCondition.Pass)
            {
                UnlockControls();
                loginItem.IsCancel = true;
                return;
            }
            autologin = login.GetAutoLogin();
            remindpwd = login.GetRemindPwd();

            loginItem.Exception += LoginItem_Exception;
            loginItem.Errored += LoginItem_Errored;
            loginItem.Complated += LoginItem_Complated;
            loginItem.Start();
        }

        private void LoginItem_Exception(object sender, ApiExceptionArgs e)
        {
            if ((sender as LoginItem).IsCancel)
                return;
            Dispatcher.Invoke(() =>
            {
                var netStatus = NetworkChecked.GetConnectType();
                var msg = LanguageS.GetConstText("Login.NetwordError");
                if (netStatus == NetworkConnectType.LinkLocalOnly || netStatus == NetworkConnectType.NoConnected)
                {
                    msg = "当前本地网络环境异常，请检查网络或稍后重试。";
                }
                MsgBoxEx.ShowMsg(this, msg);
                Logger.Error.LogFastV("login exception:", e.ToString());
                UnlockControls();
            });
        }

        private void LoginItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            if ((sender as LoginItem).IsCancel)
                return;
            Dispatcher.Invoke(() =>
            {
                UnlockControls();
                // Code 33: this version may no longer log in; the upgrade window takes over.
                if (e.ResultData.Code == 33)
                {
                    UpgradeS<UpgradeWnd>.ShowMustUpgrade();
                    return;
                }
                MsgBoxEx.ShowMsgWait(this, 2500, e.ResultData.GetErrorMsg());
            });
        }

        private void LoginItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // A cancel already unlocked the controls; a late completion is ignored.
            if (!isLoginning)
                return;
            var item = sender as LoginItem;
            if (item.IsCancel)
                return;
            LocalStorage.LoginComplate(item.SendData.Username, remindpwd ? item.SendData.Password : "", autologin);
            Dispatcher.Invoke(() =>
            {
                WebViewLoaderWnd.GotoMainWindow<MainWindow, LoginWnd>(this);
            });
        }

        private void LockControls()
        {
            login.LockControls();
            isLoginning = true;
            btnLogin.Content = LanguageS.GetConstText("Login.DoCancelLoginBtnTitle");
        }

        private void UnlockControls()
        {
            login.UnlockControls();
            isLoginning = false;
            btnLogin.Content = LanguageS.GetConstText("Login.DoLoginBtnTitle");
        }

        public void CancelLogin()
        {
            this.UnlockControls();
        }

        /// <summary>
        /// Auto login takes the path of the login button.
        /// </summary>
        private void login_AutoDoLogin(object sender, EventArgs e)
        {
            Button_Click(null, null);
        }
    }
}
