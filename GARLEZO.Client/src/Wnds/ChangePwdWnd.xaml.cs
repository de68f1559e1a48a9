/*
 * Lets the user change their password. The OK handler reads the old and new passwords and flags
 * empty new-password boxes. It stops unless the tips are clear, the new password passes the
 * length, digit and letter rules, and it matches its confirmation. It then disables the inputs and
 * starts a ChangePwdItem request, whose completion and error handlers are marshalled to the UI
 * thread with Dispatcher.Invoke. The LostFocus handlers run the same rule checks early so the tips
 * update before OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// ChangePwdWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePwdWnd : Window
    {
        public ChangePwdWnd()
        {
            InitializeComponent();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The passwords are read once here and reused for both validation and the request
            // data.
            string pwd = GARLEZO.Basic.Views.TextBoxEx.GetPasswrod(this.txtPwdNew1);
            string pwdOld = GARLEZO.Basic.Views.TextBoxEx.GetPasswrod(this.txtPwdOld);
            // Both empty checks run before anything returns, so both tips can be set at once;
            // whether to stop is decided by the TipChecked call below.
            if (string.IsNullOrEmpty(pwd))
            {
                tipPwd.Text = Basic.Services.Languages.LanguageS.GetConstText("Login.PasswordCannotBeEmpty");
                tipPwd.Visibility = Visibility.Visible;
            }
            if (string.IsNullOrEmpty(GARLEZO.Basic.Views.TextBoxEx.GetPasswrod(this.txtPwdNew2)))
            {
                tipPwd2.Text = Basic.Services.Languages.LanguageS.GetConstText("Login.PasswordCannotBeEmpty");
                tipPwd2.Visibility = Visibility.Visible;
            }
            if (!GARLEZO.Renders.Services.Extends.TipChecked.CheckTipTextBlockArr(tipPwd, tipPwd2)) { return; }
            // CheckPwd returns null when the password is acceptable and a message otherwise; the
            // message is not shown here, only its presence stops the submit.
            if (CheckPwd(pwd) != null) { return; }
            if (CheckPwd2() != null) { return; }
            // Inputs stay disabled while the request runs; the error handler re-enables them, and
            // on success the dialog closes instead.
            HandleControls(false);
            var item = new GARLEZO.Renders.WebItems.Profiles.ChangePwdItem();
            item.SendData = new GARLEZO.Renders.WebItems.Profiles.ChangePwdSenderModel
            {
                Pwd = pwdOld,
                PwdNew = pwd,
            };
            item.Complated += ChangePwdItem_Complated;
            item.Errored += ChangePwdItem_Errored;
            item.Start();
        }
        private void ChangePwdItem_Errored(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            { 
                HandleControls(true);
                // Result code 5 gets a fixed message about the old password; every other code
                // shows the result's own error text.
                if (e.ResultData.Code == 5)
                {
                    MsgBoxEx.ShowMsg(this, "旧密码错误");
                    return;
                }
                MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
            });
        }
        private void HandleControls(bool enabled)
        {
            this.txtPwdNew1.IsEnabled = enabled;
            this.txtPwdNew2.IsEnabled = enabled;
            this.txtPwdOld.IsEnabled = enabled;
            this.btnOK.IsEnabled = enabled;
        }
        private void ChangePwdItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, Basic.Services.Languages.LanguageS.GetConstText("Success"));
                // Setting DialogResult closes a window that was shown with ShowDialog.
                this.DialogResult = true;
            });
        }


        /// <summary>
        /// Returns null when the two new-password boxes are identical. When they differ only in
        /// letter case, such as "Abc12345" vs "abc12345", it returns a case-specific message, and
        /// otherwise the general mismatch message.
        /// </summary>
        private string CheckPwd2()
        {
            string pwd = GARLEZO.Basic.Views.TextBoxEx.GetPasswrod(this.txtPwdNew1);
            string pwd2 = GARLEZO.Basic.Views.TextBoxEx.GetPasswrod(this.txtPwdNew2);
            if (pwd == pwd2) { return null; }
            if (pwd.ToLower() == pwd2.ToLower()) { return Basic.Services.Languages.LanguageS.GetConstText("Password.Pwd2ErrorC"); }
            return Basic.Services.Languages.LanguageS.GetConstText("Password.Pwd2Error");
        }

        /// <summary>
        /// Returns null for an empty password, so emptiness is reported only by the separate empty
        /// checks. Otherwise it checks for a length of 8 to 32 inclusive, then at least one ASCII
        /// digit, then at least one ASCII letter, and returns the first failing rule's message;
        /// "abcdefgh" passes the length rule but fails the digit rule.
        /// </summary>
        private string CheckPwd(string pwd)
        {
            if (string.IsNullOrEmpty(pwd)) { return null; }
            if (pwd.Length < 8) { return Basic.Services.Languages.LanguageS.GetConstText("Password.MinLength"); }
            if (pwd.Length > 32) { return Basic.Services.Languages.LanguageS.GetConstText("Password.MaxLength"); }
            if (Regex.Matches(pwd, "[0-9]").Count == 0) { return Basic.Services.Languages.LanguageS.GetConstText("Password.HasNumber"); }
            if (Regex.Matches(pwd, "[a-zA-Z]").Count == 0) { return Basic.Services.Languages.LanguageS.GetConstText("Password.HasLetter"); }
            return null;
        }

        private void txtPwdNew1_LostFocus(object sender, RoutedEventArgs e)
        {
            var pwd = GARLEZO.Basic.Views.TextBoxEx.GetPasswrod(this.txtPwdNew1);
            // Runs the same rule check as OK when the box loses focus, so the tip is updated
            // early.
            GARLEZO.Renders.Services.Extends.TipChecked.CheckTipShow(tipPwd, () => { return CheckPwd(pwd); });
        }

        private void txtPwdNew2_LostFocus(object sender, RoutedEventArgs e)
        {
            GARLEZO.Renders.Services.Extends.TipChecked.CheckTipShow(tipPwd2, () => { return CheckPwd2(); });
        }

    }
}
