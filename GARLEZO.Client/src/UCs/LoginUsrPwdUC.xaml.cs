/*
 * Username and password input for the login window, backed by stored login history. Init loads the
 * history, fills the newest entry and lists all entries in a drop-down; its first call also wires
 * a proxy check box to ApiBasic.UsedSystemProxy. Choosing an entry, or typing a username that
 * matches one, fills both fields through FillLoginModel. The owning window reads values through
 * the getters and can lock the inputs while logged in.
 */
using GARLEZO.Basic;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Services;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// LoginUsrPwdUC.xaml 的交互逻辑
    /// </summary>
    public partial class LoginUsrPwdUC : UserControl
    {
        /// <summary>
        /// Copy of the history bound to lstLoginItems; deletions remove from it and from the stored
        /// list, and typed usernames are matched against it.
        /// </summary>
        ObservableCollection<LoginHisModel> listvm;
        public LoginUsrPwdUC()
        {
            InitializeComponent();

            this.Loaded += LoginUsrPwdUC_Loaded;
        }

        /// <summary>
        /// Raised only from FillLoginModel when Init(first: true) finds the newest entry marked
        /// Auto, so handlers must be attached before calling Init.
        /// </summary>
        public event EventHandler AutoDoLogin;

        private void LoginUsrPwdUC_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            LoginWndEx.RealCopy(Window.GetWindow(this), txtUsername, txtPassword, use);

            var app = Application.Current.GetApp();
            // The history drop-down toggle is shown only in sandbox or real-password mode.
            if (app.IsSandBox || app.IsRealPwdModel)
            {
                tbDown.Visibility = Visibility.Visible;
            }
        }




        public string GetUsername()
        {
            return txtUsername.Text;
        }

        public string GetPassword()
        {
            return TextBoxEx.GetPasswrod(txtPassword);
        }
        public void UsernameFocus()
        {
            txtUsername.Focus();
        }

        public void PasswordFocus()
        {
            txtPassword.Focus();
        }

        /// <summary>
        /// Turning auto-login on also turns remember-password on; the handler below turns
        /// auto-login off when remember-password is cleared.
        /// </summary>
        private void cbAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            if (cbAutoLogin.IsChecked.GetValueOrDefault())
            {
                cbRemindPwd.IsChecked = true;
            }
        }
        private void cbRemindPwd_Click(object sender, RoutedEventArgs e)
        {
            if (!cbRemindPwd.IsChecked.GetValueOrDefault())
            {
                cbAutoLogin.IsChecked = false;
            }
        }

        #region 处理登录状态下的锁定控件

        public void LockControls()
        {
            txtPassword.IsEnabled = false;
            txtUsername.IsEnabled = false;
            cbAutoLogin.IsEnabled = false;
            cbRemindPwd.IsEnabled = false;
        }

        public void UnlockControls()
        {
            txtPassword.IsEnabled = true;
            txtUsername.IsEnabled = true;
            cbAutoLogin.IsEnabled = true;
            cbRemindPwd.IsEnabled = true;
        }
        #endregion


        public bool GetAutoLogin()
        {
            return cbAutoLogin.IsChecked.GetValueOrDefault();
        }

        public bool GetRemindPwd()
        {
            return cbRemindPwd.IsChecked.GetValueOrDefault();
        }


        /// <summary>
        /// list[0] is taken as the newest entry. Null or empty history becomes an empty list, so
        /// the tip shows and the list binds to an empty collection.
        /// </summary>
        public void Init(bool first, CheckBox proxy)
        {
            var list = LocalStorage.GetLoginModelList();

            if (list != null && list.Count != 0)
            {
                var login = list[0];
                FillLoginModel(login, first, true);
            }
            else
            {
                list = new List<LoginHisModel>();
            }

            if (list.Count == 0)
            {
                tip.Visibility = Visibility.Visible;
            }
            // An ObservableCollection makes removals in the delete handler update the list on
            // screen.
            lstLoginItems.ItemsSource = listvm = new ObservableCollection<LoginHisModel>(list);

            // Only the first call wires the proxy box, so later calls add no further Click
            // handlers.
            if (first)
            {
                proxy.Click += Proxy_Click;
                if (ApiBasic.UsedSystemProxy)
                {
                    proxy.ToolTip = LanguageS.GetConstText("App.UsedSystemProxy");
                    proxy.IsChecked = true;
                }
                else
                {
                    proxy.ToolTip = LanguageS.GetConstText("App.UnuseSystemProxy");
                    proxy.IsChecked = false;
                }
            }
        }
        private void Proxy_Click(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            ApiBasic.UsedSystemProxy = cb.IsChecked.GetValueOrDefault();
            if (ApiBasic.UsedSystemProxy)
            {
                cb.ToolTip = LanguageS.GetConstText("App.UsedSystemProxy");
            }
            else
            {
                cb.ToolTip = LanguageS.GetConstText("App.UnuseSystemProxy");
            }
        }

        /// <summary>
        /// changeuser stays true while the fields are set, so txtUsername_TextChanged ignores this
        /// text and does not re-select the list. An empty stored password unchecks
        /// remember-password. Example: an Auto entry filled from Init(first: true) checks
        /// auto-login and raises AutoDoLogin; the same entry picked from the list leaves auto-login
        /// off and raises nothing.
        /// </summary>
        private void FillLoginModel(LoginHisModel login, bool first, bool autologin)
        {
            if (login != null)
            {
                changeuser = true;
                txtUsername.Text = login.Username;
                var pwd = login.GetRPassword();
                txtPassword.ChangePassword(pwd);
                cbRemindPwd.IsChecked = !string.IsNullOrEmpty(pwd);
                cbAutoLogin.IsChecked = login.Auto && first;
                changeuser = false;

                if (login.Auto && first && autologin)
                {
                    AutoDoLogin.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var login = (sender as Button).DataContext as LoginHisModel;
            // The first button removes the entry from the stored list and from listvm and then
            // saves, so the saved data no longer holds it.
            MsgBoxEx.ShowMsg(this, "要删除'" + login.Username + "'的登录记录吗？", "提示", new List<MsgHandler>()
                {
                    new MsgHandler("删除", ()=>
                    {
                        LocalStorage.GetLoginModelList().Remove(login);

                        listvm.Remove(login);
                        LocalStorage.SaveLogin();
                    }),
                    new MsgHandler("取消"),
                });
        }

        private async void lstLoginItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstLoginItems.SelectedItem != null)
            {
                FillLoginModel(lstLoginItems.SelectedItem as LoginHisModel, false, false);
                // The fields are filled at once and the drop-down closes 300 ms later.
                await Task.Delay(300);
                tbDown.IsChecked = false;
            }
        }

        bool changeuser;
        /// <summary>
        /// A username equal to a stored one, ignoring case, selects that entry, which fires
        /// SelectionChanged and fills the saved password; for example, typing "ABC" matches a
        /// stored "abc". With no match the selection stays as it is.
        /// </summary>
        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (changeuser) return;
            int index = 0;
            foreach (var item in listvm)
            {
                if (string.Compare(item.Username, txtUsername.Text, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    lstLoginItems.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }
    }
}
