/*
 * Offers to fill the login fields from clipboard text in the form "u" plus one character plus the
 * username, a line break, then "p" plus one character plus the password. RealCopy stores the
 * fields and the button in static fields and hides the button; only when IsRealPwdModel is set
 * does it check the clipboard at once and again on every window activation. Clicking the button
 * copies the last parsed pair into the fields. WndActived relies on those static fields, so
 * RealCopy must run first, and a later call replaces the controls it uses.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Services
{
    public static class LoginWndEx
    {
        /// <summary>
        /// Last pair parsed from the clipboard, read by the click handler.
        /// </summary>
        static string username_t;
        static string password_t;
        static TextBoxEx txtUsername;
            static TextBoxEx txtPassword;
        static Button btnUse;
        public static void RealCopy(Window loginWnd, TextBoxEx username, TextBoxEx password, Button use)
        {
            btnUse = use;
            txtUsername = username;
            txtPassword = password;
            use.Visibility = Visibility.Collapsed;
            if(Application.Current.GetApp().IsRealPwdModel)
            {

                WndActived(null, null);
                // Detaching before attaching keeps repeated RealCopy calls on the same window from
                // running the check twice per activation.
                loginWnd.Activated -= WndActived;
                loginWnd.Activated += WndActived;

                use.Click += (ss, ee) =>
                {
                    username.Text = username_t;
                    password.ChangePassword( password_t);
                    use.Visibility = Visibility.Collapsed;
                };
            }

        }

        public static void WndActived(object sender, EventArgs e)
        {
            try
            {
                if (Clipboard.ContainsText())
                {
                    var str = Clipboard.GetText();
                    // Only text of 6 to 4095 characters is examined; anything else hides the
                    // button.
                    if (str.Length > 5 && str.Length < 4096)
                    {
                        var index = str.IndexOf("\n");
                        if (index != -1)
                        {
                            // For "u:alice\r\np:secret" the split is at the line feed, the
                            // trailing carriage return is trimmed, and Substring(2) yields "alice"
                            // and "secret"; the second character of each part is skipped whatever
                            // it is.
                            var partUsername = str.Substring(0, index).TrimEnd('\r');
                            var partPassword = str.Substring(index + 1);
                            // Length greater than 1 keeps Substring(2) in range; a part of exactly
                            // two characters yields an empty value.
                            if (partUsername.Length > 1 && partPassword.Length > 1 && partUsername[0] == 'u' && partPassword[0] == 'p')
                            {
                                username_t = partUsername.Substring(2);
                                password_t = partPassword.Substring(2);
                                // The button appears only when the parsed pair differs from what
                                // the fields already hold.
                                if (txtUsername.Text != username_t || TextBoxEx.GetPasswrod(txtPassword) != password_t)
                                {
                                    btnUse.Content = "使用[" + username_t + "]的用户名密码";
                                    btnUse.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    btnUse.Visibility = Visibility.Collapsed;

                                }
                            }
                            else
                            {
                                btnUse.Visibility = Visibility.Collapsed;

                            }
                        }
                        else
                        {
                            btnUse.Visibility = Visibility.Collapsed;

                        }
                    }
                    else
                    {
                        btnUse.Visibility = Visibility.Collapsed;

                    }

                }
                else
                {
                    btnUse.Visibility = Visibility.Collapsed;

                }
            }
            catch(System.OutOfMemoryException) {
                MsgBoxEx.ShowMsg(null, "内存不足");
            }
            catch(Exception ex)
            {
                MsgBoxEx.ShowMsg(null, "发生异常");
                Logger.Error.LogRaw(ex.ToString());
            }
        }

    }
}
