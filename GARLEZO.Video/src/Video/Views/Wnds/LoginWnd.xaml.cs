/*
 * Drives the login window. On load it waits for pending transfer items to drain (except on the
 * first load in the process), then initializes the login control. The login button validates
 * input, wraps the credentials in a LoginItem and starts it; the item's Exception, Errored and
 * Complated events report back through the dispatcher. The isLoginning flag and CurrentLoginItem
 * let the same button cancel a running attempt, while LockControls and UnlockControls keep button
 * text and enabled state in step with that flag. The remaining handlers open the register and
 * reset dialogs, clear the resumable-transfer folder on Ctrl-click, and write a drive and
 * directory scan to a desktop text file.
 */
using SolreRa.Shared.Events.WPF;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Services;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Servers;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Video.Views.Wnds
{
    public partial class LoginWnd : Window, ILoginWnd
    {
        /// <summary>
        /// Static, so it is shared by every LoginWnd in the process; it is true only until the
        /// first Loaded handler finishes.
        /// </summary>
        private static bool first = true;

        public LoginWnd()
        {
            InitializeComponent();

            this.AddCanSystemEvents();
            this.Loaded += LoginWnd_Loaded;
        }

        private async void LoginWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // On any load after the first, the form stays disabled while TransferItemList has
            // entries, polling every 200 ms with no upper bound on the wait.
            if (first == false)
            {
                form.IsEnabled = false;
                var stopWatch = Stopwatch.StartNew();
                while (TransferItemBase.TransferItemList.Count > 0)
                    await Task.Delay(200);

                stopWatch.Stop();
                // get the elapsed time as a TimeSpan value
                TimeSpan ts = stopWatch.Elapsed;
                // Only long waits are logged: for example, three 200 ms polls take about 600 ms,
                // which exceeds 500 ms and is logged.
                if (ts > TimeSpan.FromMilliseconds(500))
                {
                    this.LogFast(Logger.Info, "transfer paused wait timespan:", ts.ToString());
                }

                await Task.Delay(400);
            }
            form.IsEnabled = true;

            // The flag is passed before it is cleared, so the login control receives true exactly
            // once per process.
            login.Init(first, chkProxy);
            first = false;


            if (App.Current.GetApp().IsRealPwdModel)
            {

                rpwdTip.Text = "真实密码模式";
            }
        }

        bool isLoginning = false;
        bool autologin = false;
        bool remindpwd = false;

        LoginItem CurrentLoginItem;

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // While an attempt runs, the button acts as cancel: marking the item cancelled makes
            // its later event handlers return early, and the controls are restored at once without
            // waiting for the request.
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


            // Kept in CurrentLoginItem so a later click can cancel it; the local copy keeps the
            // rest of this method tied to this attempt.
            var loginItem = CurrentLoginItem = new LoginItem();

            LockControls();

            // IsHashedPassword is "1" in real-password mode and null otherwise.
            var loginmodel = new LoginModel()
            {
                Username = login.GetUsername(),
                Password = usrpwd,
                IsHashedPassword = App.Current.GetApp().IsRealPwdModel ? "1" : null
            };
            loginItem.SendData = loginmodel;
            // The request starts only when WaitIfCondition yields Pass; any other result unlocks
            // the controls and marks the item cancelled.
            if (await loginItem.WaitIfCondition() != LoginCondition.Pass)
            {
                UnlockControls();
                loginItem.IsCancel = true;
                return;
            }

            // Captured now so that the completion handler decides what LocalStorage keeps.
            autologin = login.GetAutoLogin();
            remindpwd = login.GetRemindPwd();

            // Subscribing before Start means the outcome events raised by this run reach these
            // handlers.
            loginItem.Exception += LoginItem_Exception;
            loginItem.Errored += LoginItem_Errored;
            loginItem.Complated += LoginItem_Complated;
            loginItem.Start();
        }

        private void LoginItem_Exception(object sender, ApiExceptionArgs e)
        {
            // Results of a cancelled attempt are dropped; the UI work below runs through
            // Dispatcher.Invoke.
            if ((sender as LoginItem).IsCancel)
                return;

            Dispatcher.Invoke(() =>
           {
               var netStatus = NetworkChecked.GetConnectType();


               var msg = LanguageS.GetConstText("Login.NetwordError");
               // The generic network text is the default; a local-network text is used when the
               // connection type is link-local only or none.
               if (netStatus == NetworkConnectType.LinkLocalOnly || netStatus == NetworkConnectType.NoConnected)
               {
                   msg = "当前本地网络环境异常，请检查网络或稍后重试。";
               }
               else if (e.Exception is WebException
                 && (e.Exception as WebException).Response != null
                 && (e.Exception as WebException).Response is HttpWebResponse
                 && ((e.Exception as WebException).Response as HttpWebResponse).StatusCode == HttpStatusCode.BadGateway
                 && GetServerUpgradeItem.CurrentUpgrade != null)
               {
                   var stime = DateTimeEx.GetServerTime(DateTime.Now);
                   // The maintenance text is used only for a WebException whose HttpWebResponse
                   // status is 502 Bad Gateway, while an upgrade notice exists and server time
                   // lies between RepairTime and RepairTime plus TimeSpan*60; for example,
                   // TimeSpan 30 adds 1800.
                   if (stime > GetServerUpgradeItem.CurrentUpgrade.RepairTime
                   && stime < GetServerUpgradeItem.CurrentUpgrade.RepairTime + GetServerUpgradeItem.CurrentUpgrade.TimeSpan * 60)
                   {
                       msg = $"当前服务器已在{GetServerUpgradeItem.CurrentUpgrade.RepairTime:yyyy-MM-dd hh:mm}进入维护状态，预计维护时间为{GetServerUpgradeItem.CurrentUpgrade.TimeSpan}分钟，维护结束后可正常登录进行渲染。";
                   }
               }


               MsgBoxEx.ShowMsg(this, msg);
               this.LogRaw(Logger.Error, e.ToString());
               UnlockControls();
           });
        }

        /// <summary>
        /// LockControls and UnlockControls are the only places isLoginning changes; the button
        /// label switches between the cancel and login texts.
        /// </summary>
        private void LockControls()
        {
            login.LockControls();
            this.btnForgot.IsEnabled = false;
            this.btnReg.IsEnabled = false;
            isLoginning = true;
            btnLogin.Content = LanguageS.GetConstText("Login.DoCancelLoginBtnTitle");
        }

        private void UnlockControls()
        {
            login.UnlockControls();
            this.btnForgot.IsEnabled = true;
            this.btnReg.IsEnabled = true;
            isLoginning = false;
            btnLogin.Content = LanguageS.GetConstText("Login.DoLoginBtnTitle");
        }

        private void LoginItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            if ((sender as LoginItem).IsCancel)
                return;

            Dispatcher.Invoke(() =>
           {
               UnlockControls();

               // Result code 33 opens the mandatory-upgrade flow instead of the error message; the
               // controls are already unlocked by then.
               if (e.ResultData.Code == 33)
               {
                   UpgradeS<UpgradeWnd>.ShowMustUpgrade();
                   return;
               }

               // Any other error text is shown through ShowMsgWait with 2500 passed as its wait
               // value.
               MsgBoxEx.ShowMsgWait(this, 2500, e.ResultData.GetErrorMsg());
           });
        }

        private void LoginItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // Acts only while still logging in and for an item that is not cancelled; controls are
            // not unlocked here because the window moves on to the main window.
            if (isLoginning)
            {
                var item = sender as LoginItem;
                if (item.IsCancel)
                    return;

                // The password is stored only when remember-password was checked, otherwise an
                // empty string; the auto-login choice is stored as read at click time.
                LocalStorage.LoginComplate(item.SendData.Username, remindpwd ? item.SendData.Password : "", autologin);

                Dispatcher.Invoke(() =>
                {
                    WebViewLoaderWnd.GotoMainWindow<MainWindow, LoginWnd>(this);
                });
            }
        }

        private void RegButton_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new RegWnd();
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wnd.ShowDialog();
        }

        private void ForgotButton_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new ResetPasswordWnd();
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wnd.ShowDialog();
        }

        private void Path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The click does nothing unless left Ctrl is held; it then asks for confirmation
            // before clearing.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                MsgBoxEx.ShowMsg(this, "清空所有断点续传任务？",
                handlers: new System.Collections.Generic.List<MsgHandler>()
                {
                    new MsgHandler("清除",()=>
                    {
                        // The log line is written before the delete is tried, whatever the
                        // outcome.
                        this.Log(Logger.Info, "已清空断点续传任务");
                        // Up to three delete attempts: an exception moves on to the next try and
                        // success breaks out; if all three fail, nothing is reported.
                        for(int i=0;i<3;i++)
                        {
                            try
                            {
                                Directory.Delete(Path.Combine(App.Current.GetIApp().LocalAppData, ConstText.Folder_TransferDirName), true);
                            }
                            catch(Exception)
                            {
                                continue;
                            }
                            break;

                        }

                    }),
                    new MsgHandler("取消")
                });
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AboutUC.DoLogPacket();
        }

        private void StartUrl(string url, string title)
        {
            // The given url is appended to ConstText.DefaultAliyunHost.
            WebSiteStart.Start(ConstText.DefaultAliyunHost + url, title);
        }

        public void CancelLogin()
        {
            // Restores the controls only; unlike the cancel click, it does not set IsCancel on the
            // current item.
            this.UnlockControls();
        }

        private void login_AutoDoLogin(object sender, EventArgs e)
        {
            // Auto-login reuses the click path with null arguments, which works because
            // Button_Click never reads them; if an attempt is already running, this cancels it.
            Button_Click(null, null);
        }

        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            // A timestamp down to milliseconds in the name keeps separate scans from overwriting
            // each other.
            var txtfilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), DateTime.Now.ToString("yyMMddHHmmssfff.") + "show.txt");
            // The scan runs on the thread pool and updates the button label through the
            // dispatcher; after the await, the message and label reset run back on the UI thread.
            await Task.Run(() =>
            {
                using (var sw = new StreamWriter(txtfilename, false, Encoding.UTF8))
                {
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo di in allDrives)
                    {
                        // Reading DriveFormat or TotalSize on a drive that is not ready throws,
                        // so such a drive is listed without them and not scanned.
                        if (!di.IsReady)
                        {
                            sw.WriteLine(string.Format("盘符 {0}, type {1}, ready {2}", di.Name, di.DriveType, di.IsReady));
                            continue;
                        }
                        sw.WriteLine(string.Format("盘符 {0}, format {1}, type {2}, ready {3},total size {4}", di.Name, di.DriveFormat, di.DriveType, di.IsReady, di.TotalSize.ToShowSizeText()));
                        this.Dispatcher.Invoke(() =>
                        {
                            btn.Content = "正在扫描：" + di.Name + "盘";
                        });

                        ShowDirContent(sw, di.RootDirectory, 0);
                    }
                }
            });

            MsgBoxEx.ShowMsg(this, "完成,请查看" + txtfilename);
            btn.Content = "扫描测试";

        }
        private static void ShowDirContent(StreamWriter sw, DirectoryInfo dir, int depth)
        {
            // The root is depth 0, and recursion stops past depth 5, so at most six levels are
            // listed.
            if (depth > 5) return;
            try
            {
                var fileCount = 0;
                foreach (FileInfo fileInfo in dir.EnumerateFiles())
                {
                    // The check runs before writing, so 51 entries (counts 0 to 50) are written
                    // before the notice; the directory loop below follows the same rule.
                    if (fileCount > 50)
                    {
                        sw.WriteLine("show: 多于50个文件，不再显示");
                        break;
                    }
                    sw.WriteLine(string.Format("file: {0}{1}  |  {2}", "".PadLeft(depth * 4), fileInfo.FullName, fileInfo.Exists));
                    fileCount++;
                }
            }
            catch (Exception)
            {

            }

            try
            {
                var i = 0;
                // Each subdirectory is written and then scanned at once, so the output is
                // depth-first.
                foreach (DirectoryInfo dirInfo in dir.GetDirectories())
                {
                    if (i > 50)
                    {
                        sw.WriteLine("show: 多于50个文件，不再显示");
                        break;
                    }
                    sw.WriteLine(string.Format("dir--:{0}{1}  |  {2}", "".PadLeft(depth * 4), dirInfo.FullName, dirInfo.Exists));
                    i++;
                    ShowDirContent(sw, dirInfo, depth + 1);
                }
            }
            catch (Exception ex)
            {
                // Writing the error line is itself guarded, so a writer failure does not escape
                // the recursion.
                try
                {
                    sw.WriteLine("ex:  " + "".PadLeft(depth * 4) + ex.Message);
                }
                catch (Exception)
                {

                }

            }

        }
    }
}
