/*
 * Drives a password-reset dialog in three steps. A picture captcha is fetched on load, and
 * clicking the image fetches a new one. The captcha ID, the typed captcha text, the username and
 * the phone number are sent to request an SMS code, and the send button counts down meanwhile. The
 * phone, SMS code, new password and username are then sent to reset the password. Lost-focus
 * handlers show inline hints for the phone, SMS code and password fields, and the reset click
 * re-checks those hints before sending.
 */
using SolreRa.Shared.Events.WPF;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// ResetPasswordWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ResetPasswordWnd : Window
    {
        /// <summary>
        /// ID of the most recently loaded captcha. It is sent with the SMS request, and it is
        /// compared after the expiry delay to tell whether the image on screen is still the current
        /// one.
        /// </summary>
        private string Captcha;
        public ResetPasswordWnd()
        {
            InitializeComponent();

            this.Loaded += ResetPasswordWnd_Loaded;
            this.AddCanSystemEvents();

        }

        private void ResetPasswordWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing nulls reuses the click handler, so the first captcha loads as soon as the
            // window opens.
            imgCaptcha_MouseDown(null, null);
        }

        #region 获取短信验证码
        private async void btnVCode_Click(object sender, RoutedEventArgs e)
        {
            // Accepts only 11 characters starting with '1'; for example "13800000000" passes, and
            // "2380000000" fails on both counts.
            if (txtPhone.Text.Length != 11 || txtPhone.Text[0] != '1')
            {
                this.ShowMsg("请输入正确的手机号");
                return;
            }

            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                this.ShowMsg("用户名不可为空");
                return;
            }
            var item = new ForgotPwdItem()
            {
                SendData = new ForgotPwdModel()
                {
                    Username = txtUsername.Text,
                    Phone = txtPhone.Text,
                    captchaid = Captcha,
                    captchavalue = txtCaptcha.Text
                },
                LogContent = true
            };
            item.Errored += GetSmsItem_Errored;
            item.Complated += GetSmsItem_Complated;
            item.Start();

            // Disabling the button starts a 60-second countdown, shown as 60 down to 1. If
            // GetSmsItem_Errored enables the button again, the later iterations skip the delay, so
            // the loop ends at once and the label is restored.
            var btn = sender as Button;
            btn.IsEnabled = false;
            for (int i = 0; i < 60; i++)
            {
                if (!btn.IsEnabled)
                {
                    btn.Content = $"已发送（{60 - i}）";
                    await Task.Delay(1000);
                }
            }
            btn.IsEnabled = true;
            btn.Content = "获得验证码";
        }



        private void GetSmsItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.ShowMsg(e.ResultData.GetErrorMsg());
                // Enabling the button here is what cuts short the countdown loop in
                // btnVCode_Click.
                btnVCode.IsEnabled = true;
            });
        }

        private void GetSmsItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.ShowMsg("发送完成");
        }
        #endregion

        // 重置密码
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string pwd = this.pwd.GetPasswrod();

            // When this check on the four hint blocks returns false, the reset stops before the
            // password checks run.
            if (!TipChecked.CheckTipTextBlockArr(tipPhone, tipVCode, tipPwd, tipPwd2))
            {
                return;
            }
            // An empty password gets the minimum-length message, because pwd_LostFocus shows no
            // hint for empty input.
            if (string.IsNullOrEmpty(pwd))
            {
                this.ShowMsg(LanguageS.GetConstText("Password.MinLength"));
                return;
            }
            if (pwd != this.pwd2.GetPasswrod())
            {
                this.ShowMsg(LanguageS.GetConstText("Password.Pwd2Error"));
                return;
            }

            var item = new ResetPwdItem()
            {
                SendData = new ResetPwdModel()
                {
                    Password = pwd,
                    Phone = txtPhone.Text,
                    SmsCode = txtVCode.Text,
                    Username = txtUsername.Text,
                }
            };
            item.Complated += RegisterAccountItem_Complated;
            item.Start();
        }

        private void RegisterAccountItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.ShowMsg("重置完成,请关闭本窗口去登录");
        }

        private void pwd2_LostFocus(object sender, RoutedEventArgs e)
        {
            TipChecked.CheckTipShow(tipPwd2, () =>
            {
                var pwd1 = pwd.GetPasswrod();
                var pwd2 = this.pwd2.GetPasswrod();
                if (pwd1 != pwd2)
                {
                    // Passwords that differ only in letter case get their own message; for example
                    // "Abc12345" and "abc12345" give Password.Pwd2ErrorC instead of
                    // Password.Pwd2Error.
                    if (pwd1.ToLower() == pwd2.ToLower())
                        return LanguageS.GetConstText("Password.Pwd2ErrorC");
                    else
                        return LanguageS.GetConstText("Password.Pwd2Error");
                }
                else
                {
                    // Returning null means there is no error to show.
                    return null;
                }
            });
        }

        private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            var phone = txtPhone.Text;
            TipChecked.CheckTipShow(tipPhone, () =>
            {
                // An empty field produces no hint; only non-empty input that is not 11 characters
                // starting with '1' is flagged.
                if (!string.IsNullOrEmpty(phone))
                {
                    if (txtPhone.Text.Length != 11)
                    {
                        return "手机号长度不合法";
                    }
                    if (txtPhone.Text[0] != '1')
                    {
                        return "手机号不合法";
                    }
                }
                return null;
            });
        }

        private void txtVCode_LostFocus(object sender, RoutedEventArgs e)
        {
            var vcode = txtVCode.Text;
            TipChecked.CheckTipShow(tipVCode, () =>
            {
                if (!string.IsNullOrEmpty(vcode))
                {
                    // Requires exactly 6 characters, each from '0' to '9'. For example "12a456"
                    // has the right length but fails the digit loop.
                    if (vcode.Length != 6)
                    {
                        return "验证码必须是6位数字";
                    }
                    for (var i = 0; i < vcode.Length; i++)
                    {
                        if (vcode[i] > '9' || vcode[i] < '0')
                        {
                            return "验证码必须是6位数字";
                        }
                    }
                }
                return null;
            });
        }

        private void pwd_LostFocus(object sender, RoutedEventArgs e)
        {
            var pwd = this.pwd.GetPasswrod();
            TipChecked.CheckTipShow(tipPwd, () =>
            {
                // The checks run in order and return the first failure: length from 8 to 32, then
                // at least one digit, then at least one ASCII letter. For example "abcdefgh"
                // passes the length check and stops at Password.HasNumber.
                if (!string.IsNullOrEmpty(pwd))
                {
                    if (pwd.Length < 8)
                    {
                        return LanguageS.GetConstText("Password.MinLength");
                    }
                    if (pwd.Length > 32)
                    {
                        return LanguageS.GetConstText("Password.MaxLength");
                    }
                    if (Regex.Matches(pwd, "[0-9]").Count == 0)
                    {
                        return LanguageS.GetConstText("Password.HasNumber");
                    }
                    if (Regex.Matches(pwd, "[a-zA-Z]").Count == 0)
                    {
                        return LanguageS.GetConstText("Password.HasLetter");
                    }
                }
                return null;
            });
        }

        private void imgCaptcha_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the loading text over the image, and resets the faded opacity left by an
            // expired captcha.
            imgCaptchaH.Visibility = Visibility.Visible;
            imgCaptchaB.Visibility = Visibility.Hidden;
            imgCaptchaH.Text = "加载中";
            imgCaptchaB.Opacity = 1; ;

            var item = new GetSmsCaptchaItem()
            {
                LogContent = true
            };
            item.Complated += GetSmsCaptchaItem_Complated;
            item.Start();
        }

        private void GetSmsCaptchaItem_Complated(object sender, ApiEventArgs<ApiResultBasic<GetSmsCaptchaModel>> e)
        {
            // Stored before the UI work so that a later fetch replaces this ID, and the expiry
            // check below then sees the change.
            Captcha = e.ResultData.Data.CaptchaID;

            this.Dispatcher.Invoke(async () =>
            {
                imgCaptchaH.Visibility = Visibility.Hidden;
                imgCaptchaB.Visibility = Visibility.Visible;
                //解析base64验证码图片并赋值
                byte[] bytes = Convert.FromBase64String(e.ResultData.Data.CaptchaImage.Substring(e.ResultData.Data.CaptchaImage.IndexOf(',') + 1));
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(bytes);
                bitmapImage.EndInit();
                this.imgCaptcha.Source = bitmapImage;
                // Waits 110 seconds on the UI thread without blocking it. If no newer captcha has
                // replaced this one, the image is faded and marked expired; clicking it triggers a
                // refresh.
                await Task.Delay(110 * 1000);

                if (Captcha == e.ResultData.Data.CaptchaID)
                {
                    imgCaptchaH.Text = "已过期，点此刷新";
                    imgCaptchaH.Visibility = Visibility.Visible;
                    imgCaptchaB.Opacity = 0.3;
                }
            });
        }

    }
}
