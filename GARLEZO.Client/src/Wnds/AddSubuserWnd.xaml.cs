/*
 * A WPF dialog that creates a sub-account or, when UserModel has been set, edits that sub-account.
 * On load it fills the fields from UserModel, hides the priority row or the phone, SMS and captcha
 * rows depending on the current user, and fetches a captcha image when the phone rows stay
 * visible. Password boxes are checked as they lose focus, and Save checks name, password, phone
 * and quotas again before starting an add request, or an edit request plus an optional priority
 * request. When the add or edit request raises Complated, the dialog sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GARLEZO.Basic;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Basic.Models.ShowMsg;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// AddSubuserWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AddSubuserWnd : Window
    {
        /// <summary>
        /// UserModel can only be assigned after the constructor runs, so reading it is deferred to
        /// the Loaded handler.
        /// </summary>
        public AddSubuserWnd()
        {
            InitializeComponent();
            this.Loaded += AddSubuserWnd_Loaded;
        }
        /// <summary>隐藏优先级，新增子账号或没有服务器时隐藏，其他情况显示</summary>
        private bool hidePriority;
        /// <summary>打开编辑窗口</summary>
        internal SubuserVM UserModel { get; set; }

        /// <summary>
        /// Runs once per load and decides which rows are visible; Button_Click later relies on that
        /// visibility, through hidePriority and txtPhone.Visibility, to pick which checks to run.
        /// </summary>
        private void AddSubuserWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (UserModel != null)
            {
                this.txtName.Text = UserModel.Name;
                this.txtPhone.Text = UserModel.Phone;
                // Quotas arrive in hundredths, so they are divided by 100.0 for display: 1234
                // shows as "12.34", and 1200 shows as "12" because "0.##" drops trailing zeros.
                this.txtPic.Text = (UserModel.PictureQuota / 100.0).ToString("0.##");
                this.txtVdo.Text = (UserModel.VideoQuota / 100.0).ToString("0.##");
                this.txtPriority.Text = UserModel.TaskPriority.ToString();
                this.ckUseCoupon.IsChecked = UserModel.UseCoupon;
                this.ckUseFree.IsChecked = UserModel.UseFree;
                this.ckUseRender96Time.IsChecked = UserModel.UseRender96Time;
                this.ckDownloadSourceFile.IsChecked = UserModel.CanDownloadZip;
                this.Title = "修改子账号信息";

                // When editing, the priority field is shown only if the current user has VPS
                // enabled.
                if (!Application.Current.GetApp().CurrentUser.VpsEnabled)
                {
                    hidePriority = true;
                }
            }
            else
            {
                // A new sub-account never shows priority, and source-file download starts
                // unchecked.
                hidePriority = true;
                ckDownloadSourceFile.IsChecked = false;
            }

            if (hidePriority)
            {
                this.txtPriority.Visibility = Visibility.Collapsed;
                // The row height is set to zero as well, so the collapsed controls leave no empty
                // gap in the grid.
                this.priorityRow.Height = new GridLength(0);
                this.txtTitlePriority.Visibility = Visibility.Collapsed;
            }

            pwdPwd.LostFocus += PwdPwd_LostFocus;
            pwdPwd2.LostFocus += txtPwd2_LostFocus;

            // Voucher users get no phone, SMS or captcha rows. Because txtPhone is then collapsed,
            // Save runs the name-must-not-start-with-a-digit check instead of the phone check.
            if (Application.Current.GetApp().CurrentUser.Type == UserType.VoucherUser)
            {
                msmCodeRow.Height = new GridLength(0);
                msmCodeVRow.Height = new GridLength(0);
                phoneRow.Height = new GridLength(0);
                this.txtTitlePhone.Visibility = Visibility.Collapsed;
                txtPhone.Visibility = Visibility.Collapsed;
                btnSmsCode.Visibility = Visibility.Collapsed;
                txtTitleSmsCode.Visibility = Visibility.Collapsed;
                this.txtSmsCode.Visibility = Visibility.Collapsed;
                imgCaptchaB.Visibility = Visibility.Collapsed;
                txtCaptcha.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtTitlePic.Content = "效果图余额";
                txtTitleVdo.Content = "影视版余额";
                // Called with null arguments to load the first captcha; the handler never reads
                // them.
                imgCaptcha_MouseDown(null, null);
            }
        }

        #region 密码格式验证
        /// <summary>
        /// An empty password raises no tip, so an edit can leave the password unchanged. Only the
        /// first failing rule is reported: "abcdefgh" passes the length checks and stops at
        /// HasNumber.
        /// </summary>
        private void PwdPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            var pwdBox = sender as Control;
            var pwd = TextBoxEx.GetPasswrod(pwdBox);

            TipChecked.CheckTipShow(txtPwd1Tip, () =>
            {
                if (!string.IsNullOrEmpty(pwd))
                {
                    if (pwd.Length < 8)
                    {
                        return LanguageS.GetConstText("Password.MinLength");
                    }
                    else if (pwd.Length > 32)
                    {
                        return LanguageS.GetConstText("Password.MaxLength");
                    }
                    else if (Regex.Matches(pwd, "[0-9]").Count == 0)
                    {
                        return LanguageS.GetConstText("Password.HasNumber");
                    }
                    else if (Regex.Matches(pwd, "[a-zA-Z]").Count == 0)
                    {
                        return LanguageS.GetConstText("Password.HasLetter");
                    }
                }
                return null;
            });

            // Changing the first password can make an earlier confirmation wrong, so the
            // confirmation is checked again, but only once something has been typed into it.
            if (!string.IsNullOrEmpty(TextBoxEx.GetPasswrod(pwdPwd2)))
            {
                txtPwd2_LostFocus(null, null);
            }
        }

        /// <summary>
        /// Passwords that differ only in letter case get their own message: "Abc12345" against
        /// "abc12345" yields Pwd2ErrorC, while "Abc12345" against "xyz12345" yields Pwd2Error.
        /// </summary>
        private void txtPwd2_LostFocus(object sender, RoutedEventArgs e)
        {
            TipChecked.CheckTipShow(txtPwd2Tip, () =>
            {
                var pwd1 = TextBoxEx.GetPasswrod(pwdPwd);
                var pwd2 = TextBoxEx.GetPasswrod(pwdPwd2);

                if (pwd1 != pwd2)
                {
                    if (pwd1.ToLower() == pwd2.ToLower())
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
        #endregion

        /// <summary>保存</summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Quotas are sent in hundredths, so toHundredths scales the entered value by 100. The cast to
            // long truncates: 12.345 becomes 1234.5 and then 1234.
            int toHundredths = 100;
            // Stops the save while the check over both password tip blocks fails, so a mismatch
            // shown on focus loss also blocks submission.
            if (!TipChecked.CheckTipTextBlockArr(new[] { txtPwd1Tip, txtPwd2Tip }))
            {
                return;
            }

            // Names must be 6 to 32 characters long, both ends included.
            if (this.txtName.Text.Length < 6 || this.txtName.Text.Length > 32)
            {
                MsgBoxEx.ShowMsg(this, "用户名不可少于6或大于32个字符");
                return;
            }
            foreach (var item in this.txtName.Text)
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, so non-Latin letters
                // pass this loop as well as ASCII letters.
                if (!char.IsLetterOrDigit(item) && item != '_')
                {
                    MsgBoxEx.ShowMsg(this, "用户只能是大小写字母、数字或下划线");
                    return;
                }
            }

            var pwd = TextBoxEx.GetPasswrod(pwdPwd);
            var pwd2 = TextBoxEx.GetPasswrod(pwdPwd2);
            if (pwd != pwd2)
            {
                MsgBoxEx.ShowMsg(this, "密码不统一");
                return;
            }
            // An empty password passes here; it is required only for a new sub-account, further
            // down.
            if (pwd.Length < 8 && pwd.Length != 0)
            {
                MsgBoxEx.ShowMsg(this, "密码长度不符合");
                return;
            }

            if (this.txtPhone.Visibility == Visibility.Visible)
            {
                // Only the length of 11 and a leading '1' are checked here.
                if (this.txtPhone.Text.Length != 11 || txtPhone.Text[0] != '1')
                {
                    MsgBoxEx.ShowMsg(this, "请填写正确的手机号");
                    return;
                }
            }
            else
            {
                // Reached only when the phone field is collapsed, which happens for voucher users.
                if (char.IsDigit(this.txtName.Text[0]))
                {
                    MsgBoxEx.ShowMsg(this, "用户名不能以数字开头");
                    return;
                }
            }

            //效果率图,影视×100
            decimal? picQuota = null;
            decimal? vdoQuota = null;
            var priority = 0;

            decimal picValue;
            // decimal.TryParse uses the current culture, and an empty or unparsable field leaves
            // the quota null.
            if (decimal.TryParse(this.txtPic.Text, out picValue))
            {
                picQuota = picValue;
            }
            decimal vdoValue;
            if (decimal.TryParse(this.txtVdo.Text, out vdoValue))
            {
                vdoQuota = vdoValue;
            }

            // Both quota fields are required, though zero is a valid value.
            if (picQuota == null || vdoQuota == null)
            {
                MsgBoxEx.ShowMsg(this, "请输入必填项");
                return;
            }

            if (vdoQuota < 0 || picQuota < 0)
            {
                MsgBoxEx.ShowMsg(this, "共享额度不可为负数");
                return;
            }

            // No UserModel means the dialog is creating a sub-account; otherwise it edits
            // UserModel.Id.
            if (this.UserModel == null)
            {
                if (string.IsNullOrEmpty(pwd))
                {
                    MsgBoxEx.ShowMsg(this, "请输入密码");
                    return;
                }

                // The request runs once Start is called, and SubuserItem_Complated closes the
                // dialog when it raises Complated.
                var item = new AddSubuserItem();
                item.SendData = new AddSubuserModel
                {
                    Name = this.txtName.Text,
                    Phone = this.txtPhone.Text,
                    Password = pwd,

                    UseCoupon = this.ckUseCoupon.IsChecked == true,
                    UseFree = this.ckUseFree.IsChecked == true,
                    UseRender96Time = this.ckUseRender96Time.IsChecked == true,
                    DownloadSourceFile = this.ckDownloadSourceFile.IsChecked == true,

                    PictureQuota = (long?)(picQuota * toHundredths),//分点 100
                    VideoQuota = (long?)(vdoQuota * toHundredths),

                    SMSCode = txtSmsCode.Text
                };
                item.Complated += SubuserItem_Complated;
                item.Start();
                return;
            }
            else
            {
                // Priority is parsed and range-checked only while its field is visible; otherwise
                // it stays 0 and no priority request is sent.
                if (hidePriority == false)
                {
                    if (!int.TryParse(this.txtPriority.Text, out priority))
                    {
                        MsgBoxEx.ShowMsg(this, "请输入0-100的整数");
                        return;
                    }
                    if (priority < 0 || priority > 100)
                    {
                        MsgBoxEx.ShowMsg(this, "请输入0-100的整数");
                        return;
                    }
                }
                // The edit sends no SMS code, and an empty password is sent as null so the
                // existing password is kept.
                var item = new EditSubuserItem();
                item.SendData = new ModifySubuserModel
                {
                    SubAccountID = UserModel.Id,
                    Name = this.txtName.Text,
                    Phone = this.txtPhone.Text,

                    UseCoupon = this.ckUseCoupon.IsChecked == true,
                    UseFree = this.ckUseFree.IsChecked == true,
                    UseRender96Time = this.ckUseRender96Time.IsChecked == true,
                    DownloadSourceFile = this.ckDownloadSourceFile.IsChecked == true,

                    Password = string.IsNullOrEmpty(pwd) ? null : pwd,

                    PictureQuota = (long?)(picQuota * toHundredths),
                    VideoQuota = (long?)(vdoQuota * toHundredths),
                };
                item.Complated += SubuserItem_Complated;
                item.Start();

                // Priority goes in a separate request started right after the edit. It has no
                // completion handler, so closing the dialog depends only on the edit request.
                if (hidePriority == false)
                {
                    var priorityItem = new SetSubuserPriorityItem();
                    priorityItem.SendData = new List<SetSubuserPriorityModel>() {
                        new SetSubuserPriorityModel (){ ID=UserModel.Id, TaskPriority=priority }
                    };
                    priorityItem.Start();
                }
                return;
            }
        }

        /// <summary>
        /// Completion may arrive off the UI thread, so DialogResult is set through the Dispatcher.
        /// Setting it closes a window opened with ShowDialog.
        /// </summary>
        private void SubuserItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                DialogResult = true;
            });
        }

        /// <summary>
        /// Sending an SMS code needs a phone number in valid form and some captcha text. The
        /// captcha id from the most recent fetch is sent along with the typed text.
        /// </summary>
        private void btnSmsCode_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtPhone.Text.Length != 11 || txtPhone.Text[0] != '1')
            {
                MsgBoxEx.ShowMsg(this, "请填写正确的手机号");
                return;
            }
            if (string.IsNullOrWhiteSpace(txtCaptcha.Text))
            {
                MsgBoxEx.ShowMsg(this, "请填写图形验证码");
                return;
            }

            var subuseritem = new AddSubuserSmsCodeItem();
            subuseritem.SendData = new AddSubuserSmsCodeModel()
            {
                SubAccountPhone = this.txtPhone.Text,
                captchaid = this.Captcha,
                captchavalue = this.txtCaptcha.Text
            };
            subuseritem.Complated += AddSubuserSmsCodeItem_Complated;
            subuseritem.Start();
        }

        /// <summary>
        /// After a success the button stays disabled, so this window cannot request a second code.
        /// </summary>
        private void AddSubuserSmsCodeItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                btnSmsCode.Content = "发送成功";
                btnSmsCode.IsEnabled = false;
            });
        }

        /// <summary>
        /// Holds the captcha id from the latest fetch; each click on the image replaces it,
        /// together with the picture.
        /// </summary>
        private string Captcha;

        /// <summary>
        /// The placeholder imgCaptchaH shows while the new image loads and is swapped back for
        /// imgCaptchaB when the fetch completes.
        /// </summary>
        private void imgCaptcha_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.imgCaptchaH.Visibility = Visibility.Visible;
            this.imgCaptchaB.Visibility = Visibility.Collapsed;

            var captchaItem = new GetSmsCaptchaItem();
            captchaItem.Complated += GetSmsCaptchaItem_Complated;
            captchaItem.Start();
        }

        private void GetSmsCaptchaItem_Complated(object sender, ApiEventArgs<ApiResultBasic<GetSmsCaptchaModel>> e)
        {
            // The id is stored on the completion thread, before the UI update is queued, so a
            // later SMS request pairs it with the new image.
            this.Captcha = e.ResultData.Data.CaptchaID;
            this.Dispatcher.Invoke(() =>
            {
                this.imgCaptchaH.Visibility = Visibility.Collapsed;
                this.imgCaptchaB.Visibility = Visibility.Visible;

                // Everything up to and including the first comma is removed, as in a data URI such
                // as "data:image/png;base64,AAAA". With no comma, IndexOf returns -1, the start
                // index becomes 0, and the whole string is decoded.
                var bytes = Convert.FromBase64String(e.ResultData.Data.CaptchaImage.Substring(e.ResultData.Data.CaptchaImage.IndexOf(',') + 1));
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                this.imgCaptcha.Source = image;
            });
        }
    }
}
