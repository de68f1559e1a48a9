/*
 * Runs the account registration window. Loading the window fetches an image captcha, whose ID is
 * stored in Captcha and sent along with the phone number to request an SMS code. A successful SMS
 * send enables the register button. Per-field LostFocus handlers show inline tips, and a debounced
 * TextChanged handler asks the server whether a username is taken, caching the answers in
 * UsernameExisted. RegBuuton_Click repeats the key checks before submitting, and server errors are
 * routed back to the matching tip or a message box.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Window = System.Windows.Window;
using System.Collections.Generic;
using System.IO;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// RegWnd.xaml 的交互逻辑
    /// </summary>
    public partial class RegWnd : Window
    {

        #region 验证码
        /// <summary>
        /// Holds the ID of the most recently loaded captcha image. It is overwritten on each load,
        /// and the expiry timer compares against it to tell whether a newer captcha has replaced
        /// the one it was started for.
        /// </summary>
        private string Captcha = null!;
        /// <summary>
        /// Caches server answers per username: true means taken, false means free. TextChanged
        /// fills it and uses both values, while LostFocus only consults the true entries.
        /// </summary>
        private Dictionary<string,bool> UsernameExisted = new();
        /// <summary>
        /// The last username text handled by TextChanged, so repeated events for unchanged text are
        /// ignored.
        /// </summary>
        private string? lastUsername;
        public RegWnd()
        {
            InitializeComponent();
            Loaded += RegWnd_Loaded;
        }

        private void RegWnd_Loaded(object? sender, RoutedEventArgs e)
        {
            // Reuses the click handler to fetch the first captcha. The null arguments are fine
            // because that handler does not read them.
            imgCaptcha_MouseDown(null!, null!);
        }

        private void GetSmsCaptchaItem_Complated(object? sender, ApiEventArgs<ApiResultBasic<GetSmsCaptchaModel>> e)
        {
            // The ID is recorded before the UI work so that an SMS request made right after uses
            // the captcha now being shown.
            Captcha = e.ResultData.Data.CaptchaID;
            // Dispatcher.Invoke makes the image and visibility updates run on the window's thread,
            // whichever thread raises the completion event.
            Dispatcher.Invoke(async () =>
            {
                imgCaptchaH.Visibility = Visibility.Hidden;
                imgCaptchaB.Visibility = Visibility.Visible;

                // Drops everything up to and including the first comma, so a data-URI prefix such
                // as "data:image/png;base64," is removed before Base64 decoding. With no comma,
                // IndexOf gives -1, the start index becomes 0, and the whole string is decoded.
                var imageBytes = Convert.FromBase64String(e.ResultData.Data.CaptchaImage.Substring(e.ResultData.Data.CaptchaImage.IndexOf(',') + 1));
                var bitmap = new BitmapImage();
                bitmap.BeginInit();

                bitmap.StreamSource = new MemoryStream(imageBytes);
                bitmap.EndInit();
                imgCaptcha.Source = bitmap;

                // Waits 110 seconds (1000 * 110 ms) before marking the captcha expired.
                await Task.Delay(1000 * 110);
                // Only marks the image expired if no newer captcha has replaced it since. A
                // refresh stores a new CaptchaID, so the older timer does nothing.
                if(Captcha== e.ResultData.Data.CaptchaID)
                {
                    imgCaptchaH.Text = "已过期，点此刷新";
                    imgCaptchaH.Visibility = Visibility.Visible;
                    imgCaptchaB.Opacity = 0.3;
                }
            });
        }

        private async void btnVCode_Click(object sender, RoutedEventArgs e)
        {
            // Requires 11 digits starting with 1 whose second digit is 3 through 9, for example
            // 13812345678.
            if(new Regex("^1[3456789]\\d{9}$").IsMatch(txtPhone.Text) == false)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckPhoneError"));
                return;
            }
            // The SMS request carries the captcha ID and the typed captcha text, so an empty
            // captcha entry is rejected before any request.
            if(string.IsNullOrEmpty(txtCaptcha.Text))
            {
                MsgBoxEx.ShowMsg(this, "请先输入图形验证码");
                return;
            }

            var sendSmsItem = new SendSmsItem()
            {
                Phone = txtPhone.Text,
                CaptchaID = Captcha,
                CaptchaValue = txtCaptcha.Text
            };
            sendSmsItem.Errored += SendSmsItem_Errored;
            sendSmsItem.Complated += SendSmsItem_Complated;
            sendSmsItem.Start();

            // Disables the button and counts down from 60, showing 60, 59, …, 1 once per second.
            btnVCode.IsEnabled = false;
            for (int i = 0; i < 60; i++)
            {
                // SendSmsItem_Errored re-enables the button, which ends the countdown early on the
                // next tick, up to a second later.
                if (btnVCode.IsEnabled == true) { break; }

                btnVCode.Content = string.Format(LanguageS.GetConstText("Register.VCodeContentFormat"),(60 - i));
                await Task.Delay(1000);
            }
            // Restores the button after either the full countdown or an early stop.
            btnVCode.IsEnabled = true;
            btnVCode.Content = LanguageS.GetConstText("Register.GetVCodeBtnContent");

        }
        private void SendSmsItem_Errored(object? sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
                // Re-enabling lets the user retry at once and also stops the running countdown
                // loop in btnVCode_Click.
                btnVCode.IsEnabled = true;
            });
        }
        private void SendSmsItem_Complated(object? sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                // The register button is enabled, and its tooltip cleared, only after an SMS code
                // has been sent successfully.
                btnReg.IsEnabled = true;
                btnReg.ToolTip = null;
            });
        }

        #endregion

        #region 注册
        private void RegBuuton_Click(object sender, RoutedEventArgs e)
        {
            // Stops if any inline tip is flagged by TipChecked; the checks below then repeat the
            // essential rules in case a field never lost focus.
            if (!TipChecked.CheckTipTextBlockArr(new TextBlock[] { tipMail, tipPhone, tipPwd, tipUsername, tipVCode, tipPwd2 }))
                return;

            #region 检测
            var username = txtUsername.Text;
            // Only the minimum length of 6 is rechecked here. The limit of 32 and the
            // no-leading-digit rule are enforced by txtUsername_LostFocus.
            if (username.Length < 6)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckUsernameMinLength"));
                return;
            }
            foreach (var item in username)
            {
                // char.IsLetter accepts any Unicode letter, so this accepts a wider set of letters
                // than the ranges listed in txtUsername_LostFocus.
                if ((char.IsLetter(item) == false && char.IsDigit(item) == false) && item != '_')
                {
                    MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckUsernameError"));
                    return;
                }
            }

            if (new Regex("^[A-Za-z0-9\\u4e00-\\u9fa5\\._-]+@[a-zA-Z0-9_-]+(\\.[a-zA-Z0-9_-]+)+$").IsMatch(txtMail.Text) == false)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckMailError"));
                return;
            }

            if (string.IsNullOrEmpty(txtVCode.Text) || txtVCode.Text.Length != 6)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckVCodeLengthNot6"));
                return;
            }

            // Only the length is rechecked here. The prefix rule of the phone regex was applied
            // when the SMS code was requested.
            if (string.IsNullOrEmpty(txtPhone.Text) || txtPhone.Text.Length != 11)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.CheckPhoneError"));
                return;
            }

            if (string.IsNullOrEmpty(txtMail.Text))
            {
                MsgBoxEx.ShowMsg(this, "邮箱是必须项");
                return;
            }

            // Only emptiness and the match with the confirmation field are rechecked here. Length
            // and character-class rules come from txtPwd_LostFocus.
            var pwdValue = TextBoxEx.GetPasswrod(txtPwd);
            if (string.IsNullOrEmpty(pwdValue))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Password.MinLength"));
                return;
            }
            if (pwdValue != TextBoxEx.GetPasswrod(txtPwd2))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Password.Pwd2Error"));
                return;
            }
            #endregion

            // The introducer field comes from txtPeople and is sent even when it is empty.
            var apiBasicItem = new RegisterAccountItem()
            {
                SendData = new RegisterModel()
                {
                    Email = txtMail.Text,
                    UserName = txtUsername.Text,
                    Password = TextBoxEx.GetPasswrod(txtPwd),
                    Phone = txtPhone.Text,
                    SmsCode = txtVCode.Text,
                     introducername = txtPeople.Text,
                }
            };

            apiBasicItem.Errored += RegisterAccountItem_Errored;
            apiBasicItem.Complated += RegisterAccountItem_Complated;
            apiBasicItem.Start();
        }

        private void RegisterAccountItem_Errored(object? sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                // Code 4 shows the server's own message unchanged.
                if(e.ResultData.Code == 4)
                {
                    MsgBoxEx.ShowMsg(this, e.ResultData.Msg);
                    return;
                }
                // Code 3 is mapped to a field tip by searching the message, ignoring case, for
                // user, then email, then phone. The first match wins, so a message mentioning both
                // user and email only marks the username.
                if(e.ResultData.Code == 3)
                {
                    if (e.ResultData.Msg.ToLower().Contains("user"))
                    {
                        tipUsername.Visibility = Visibility.Visible;
                        tipUsername.Text = LanguageS.GetConstText("Register.CheckUsernameExist");
                        return;
                    }
                    else if (e.ResultData.Msg.ToLower().Contains("email"))
                    {
                        tipMail.Visibility = Visibility.Visible;
                        tipMail.Text = LanguageS.GetConstText("Register.CheckMailExist");
                        return;
                    }
                    else if (e.ResultData.Msg.ToLower().Contains("phone"))
                    {
                        tipPhone.Visibility = Visibility.Visible;
                        tipPhone.Text = LanguageS.GetConstText("Register.CheckPhoneExist");
                        return;
                    }
                }
                    // Reached for any other code, or a code 3 whose message names none of the
                    // three fields.
                    MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
            });
        }
        private void RegisterAccountItem_Complated(object? sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Register.RegComplete"));
            });
        }
        #endregion

        #region Text检测
        //检测用户名
        private void txtUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            // The text is read before the check is passed to TipChecked, so the lambda sees the
            // value from the moment focus was lost.
            string username = txtUsername.Text;
            TipChecked.CheckTipShow(tipUsername, () =>
            {
                if (string.IsNullOrEmpty(username) == false)
                {
                    // Only a cached true (taken) produces a tip here; a false entry or no entry
                    // falls through to the local format checks.
                    if(UsernameExisted.ContainsKey(username) && UsernameExisted[username])
                    {
                        return LanguageS.GetConstText("Register.CheckUsernameExist");
                    }
                    // A username starting with a digit, e.g. 1abcdef, is rejected before the
                    // length is checked.
                    if (username[0] >= '0' && username[0] <= '9')
                    {
                        return LanguageS.GetConstText("Register.CheckUsernameNoBegin");
                    }
                    if (6 > username.Length)
                    {
                        return LanguageS.GetConstText("Register.CheckUsernameMinLength");
                    }
                    if (username.Length > 32)
                    {
                        return LanguageS.GetConstText("Register.CheckUsernameMaxength");
                    }
                    foreach (var item in username)
                    {
                        if (char.IsDigit(item)) { continue; }
                        if (item >= 'A' && item <= 'Z') { continue; }
                        if (item >= 'a' && item <= 'z') { continue; }
                        // Accepts CJK characters in U+4E00–U+9FA5 as well as ASCII letters, digits
                        // and underscore.
                        if (item >= '\u4E00' && item <= '\u9FA5') { continue; }

                        if (item != '_')
                        {
                            return LanguageS.GetConstText("Register.CheckUsernameError");
                        }
                    }
                }
                // Null means no problem found, including for an empty field.
                return null;
            });
        }

        //检测手机号
        private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            string phone = txtPhone.Text;
            TipChecked.CheckTipShow(tipPhone, async () =>
            {
                if (string.IsNullOrEmpty(phone) == false)
                {
                    // Tests the live textbox rather than the captured phone value.
                    if (txtPhone.Text.Length != 11)
                    {
                        return LanguageS.GetConstText("Register.CheckPhoneLengthError");
                    }
                    var result = await new CheckPhoneItem()
                    {
                        Phone = phone
                    }.StartAsync();
                    // A null result (no server answer) produces no tip, so the field is not marked
                    // invalid.
                    if (result == null)
                    {
                        return null;
                    }
                    if (result.Data.exist == true)
                    {
                        return LanguageS.GetConstText("Register.CheckPhoneExist");
                    }
                }
                return null;
            });
        }

        //检测邮箱
        private void txtMail_LostFocus(object sender, RoutedEventArgs e)
        {
            string email = txtMail.Text;
            TipChecked.CheckTipShow(tipMail, () =>
            {
                // Applies the same address regex as RegBuuton_Click, to the live textbox text.
                if (new Regex("^[A-Za-z0-9\\u4e00-\\u9fa5\\._-]+@[a-zA-Z0-9_-]+(\\.[a-zA-Z0-9_-]+)+$").IsMatch(txtMail.Text) == false)
                {
                    return LanguageS.GetConstText("Register.CheckMailError");
                }
                return null;
            });
        }

        //检测密码1
        private void txtPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            string pwd = TextBoxEx.GetPasswrod(txtPwd);
            TipChecked.CheckTipShow(tipPwd, () =>
            {
                if (string.IsNullOrEmpty(pwd) == false)
                {
                    // Passwords must be 8 to 32 characters and contain at least one ASCII digit
                    // and one ASCII letter; for example, abcdefgh fails the digit test.
                    if (8 > pwd.Length)
                    {
                        return LanguageS.GetConstText("Password.MinLength");
                    }
                    if (pwd.Length > 32)
                    {
                        return LanguageS.GetConstText("Password.MaxLength");
                    }
                    if(0 == Regex.Matches(pwd, @"[0-9]").Count)
                    {
                        return LanguageS.GetConstText("Password.HasNumber");
                    }
                    if (0 == Regex.Matches(pwd, @"[a-zA-Z]").Count)
                    {
                        return LanguageS.GetConstText("Password.HasLetter");
                    }
                }
                return null;
            });
        }

        //检测验证码
        private void txtVCode_LostFocus(object sender, RoutedEventArgs e)
        {
            string vcode = txtVCode.Text;
            TipChecked.CheckTipShow(tipVCode, () =>
            {
                if (string.IsNullOrEmpty(vcode) == false)
                {
                    if (vcode.Length != 6)
                    {
                        return LanguageS.GetConstText("Register.CheckVCodeLengthNot6");
                    }
                    foreach (var item in vcode)
                    {
                        if (item >= '0' && item <= '9') { continue; }

                        // A non-digit character reuses the length message key, so any code other
                        // than exactly six ASCII digits shows the same tip.
                        return LanguageS.GetConstText("Register.CheckVCodeLengthNot6");
                    }
                }
                return null;
            });
        }

        //检测2次密码
        private void txtPwd2_LostFocus(object sender, RoutedEventArgs e)
        {
            TipChecked.CheckTipShow(tipPwd2, () =>
            {
                // Both passwords are read inside the lambda, unlike the other handlers, which
                // capture the text beforehand.
                var pwd = TextBoxEx.GetPasswrod(txtPwd);
                var pwd2 = TextBoxEx.GetPasswrod(txtPwd2);
                if (pwd != pwd2)
                {
                    // Passwords that differ only in letter case, such as Abc12345 and abc12345,
                    // get their own message.
                    if (pwd.ToLower() == pwd2.ToLower())
                    {
                        return LanguageS.GetConstText("Password.Pwd2ErrorC");
                    }
                    else
                    {
                        return LanguageS.GetConstText("Password.Pwd2Error");
                    }
                }
                return null;
            });
        }

        //文本变更事件
        private async void txtUsername_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var oldname = txtUsername.Text;
            // TextChanged can fire for text already handled; comparing with lastUsername skips
            // those repeats.
            if (oldname == lastUsername)
            {
                return;
            }
            lastUsername = oldname;
            // Lengths outside 6–32 hide the tip and skip the server query, because the format
            // checks in LostFocus report those cases.
            if (oldname.Length < 6 || oldname.Length > 32)
            {
                tipUsername.Visibility = Visibility.Hidden;
                return;
            }
            // Waits 200 ms and continues only if the text has not changed since, so a burst of
            // keystrokes leads to one lookup for the final text.
            await Task.Delay(200);
            if (oldname == txtUsername.Text)
            {
                    // A cached answer of either kind is used without asking the server again.
                    if (UsernameExisted.ContainsKey(oldname))
                    {
                        if (UsernameExisted[oldname])
                        {
                            tipUsername.Visibility = Visibility.Visible;
                            tipUsername.Text = LanguageS.GetConstText("Register.CheckUsernameExist");
                        }
                        else
                        {
                            tipUsername.Visibility = Visibility.Hidden;
                        }
                        return;
                    }

                    var result = await new CheckUsernameItem()
                    {
                        Username = oldname
                    }.StartAsync();
                    // Ignores the reply if the text changed during the request, so a late answer
                    // for an old name cannot overwrite the current tip. The answer is then not
                    // cached either.
                    if (txtUsername.Text == oldname)
                    {
                        if (result == null)
                        {
                            return;
                        }
                        if (result.Data.exist == true)
                        {
                            tipUsername.Visibility = Visibility.Visible;
                            tipUsername.Text = LanguageS.GetConstText("Register.CheckUsernameExist");
                            UsernameExisted[oldname] = true;
                        }
                        else
                        {
                            tipUsername.Visibility = Visibility.Hidden;
                            UsernameExisted[oldname] = false;
                        }
                    }
            }
        }

        #endregion

        /// <summary>
        /// Shows a loading text over a hidden image, resets the opacity dimmed by a previous
        /// expiry, and requests a new captcha. GetSmsCaptchaItem_Complated swaps the image back in.
        /// </summary>
        private void imgCaptcha_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            imgCaptchaH.Visibility = Visibility.Visible;
            imgCaptchaB.Visibility = Visibility.Hidden;
            imgCaptchaH.Text = "加载中";
            imgCaptchaB.Opacity = 1.0;

            var getSmsCaptchaItem = new GetSmsCaptchaItem();
            getSmsCaptchaItem.Complated += GetSmsCaptchaItem_Complated;
            getSmsCaptchaItem.Start();
        }
    }
}
