/*
 * Runs the uninstall feedback window. On load it reads the signed-in user from a local file, shows
 * five reasons in random order across two panels, and asks the service for the newest client
 * version to decide whether reinstall is offered. The buttons that end the session (close, cancel,
 * upgrade, contact, or running the uninstaller silently) each set CloseType and then call
 * SaveUninstallInfo, which posts at most one report per window. ChangeUI switches between three
 * pages. On the success page it also removes leftover uninstaller files and the plugin upgrade
 * config.
 */
using GARLEZO.Pictures.Uninstall.Third;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace GARLEZO.Pictures.Uninstall
{
    /// <summary>
    /// Body of the feedback POST. The JsonProperty attributes give snake_case keys, while Username,
    /// Status and Data keep their property names. Data carries a small JSON text as a plain string,
    /// not as a nested object.
    /// </summary>
    public class UninstallInfoModel
    {
        [JsonProperty("user_id")]
        public long UserId { get; set; }
        public string Username { get; set; }
        [JsonProperty("client_version")]
        public string ClientVersion { get; set; }
        public int Status { get; set; }
        [JsonProperty("duration_of_select")]
        public int DurationOfSelect { get; set; }
        [JsonProperty("duration_of_reason")]
        public int DurationOfReason { get; set; }
        public string Data { get; set; }
    }


    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string Host = "picture-service.example";
        // The setting GARLEZO_API_HOST (an address such as http://127.0.0.1:5080/), when set and not empty, takes the place of Host.
        private static readonly string ServiceHost = Environment.GetEnvironmentVariable("GARLEZO_API_HOST") is string setting && setting != "" ? new Uri(setting).Authority : Host;

        private DateTime CurrentTime;
        /// <summary>
        /// Filled from curlogin.json on load; they stay 0 and null when the file is missing or has
        /// no comma.
        /// </summary>
        private long userid;
        private string username;

        /// <summary>
        /// Remembers the page index last passed to ChangeUI.
        /// </summary>
        private int lastIndex = 0;
        #region 随机内容存储对象
        /// <summary>
        /// Pairs a reason with a random sort key. The single static Random, seeded from the current
        /// millisecond, gives every instance its key at construction.
        /// </summary>
        private class R
        {
            static Random random;
            public int Key { get; set; }
            public string Content { get; set; }
            public int Random { get; set; }
            public R()
            {
                this.Random = random.Next();
            }
            static R()
            {
                random = new Random(DateTime.Now.Millisecond);
            }
        }

        #endregion
        /// <summary>
        /// Zero means no reason was picked; the value ends up in the report's Data field.
        /// </summary>
        private int selectedReasonKey = 0;
        /// <summary>
        /// Key of the reason radio button checked last, so that a second click on the same button
        /// can clear it.
        /// </summary>
        private int? lastkey = null;
        /// <summary>
        /// Both durations are sent as whole seconds, truncated by the int cast.
        /// </summary>
        private TimeSpan selectDuration = TimeSpan.Zero;
        private TimeSpan reasonDuration = TimeSpan.Zero;
        /// <summary>
        /// 关闭类型
        /// </summary>
        private int CloseType = 0;
        /// <summary>
        /// Set only when the main executable exists next to the uninstaller; otherwise the report
        /// carries null.
        /// </summary>
        private string clientVersion;
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }
        /// <summary>
        /// Stays empty unless the service reports a newer version; in that case the reinstall
        /// button is disabled.
        /// </summary>
        private string downloadUrl = "";
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string curLoginFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"GARLEZO.Client.Pictures", "curlogin.json");

            if (File.Exists(curLoginFile))
            {
                string curLogin = File.ReadAllText(curLoginFile);
                // The file holds "id,name" and only the first comma splits it, so "42,ab,c" gives
                // user id 42 and name "ab,c".
                int firstindex = curLogin.IndexOf(',');
                if (firstindex != -1)
                {
                    try
                    {

                        // The name is assigned before the id is parsed, so a bad id leaves the
                        // name set and userid at 0.
                        this.username = curLogin.Substring(firstindex + 1);
                        this.userid = int.Parse(curLogin.Substring(0, firstindex));

                    }
                    catch (Exception)
                    {
                    }
                }
            }

            this.CurrentTime = DateTime.Now;

            List<R> reasons = new List<R>() {
                new R() { Key = 1, Content = "我不再需要这项服务" },
                new R() { Key = 2, Content = "我对产品价格不满意" },
                new R() { Key = 3, Content = "产品功能不能满足需要" },
                new R() { Key = 4, Content = "产品品质不佳，体验不好" },
                new R() { Key = 5, Content = "我不满意客户服务的支持" }
            };
            // Sorting by each item's random key shuffles the five reasons.
            reasons.Sort((l, r) => { return l.Random.CompareTo(r.Random); });

            // 取上取整
            int count = (int)Math.Ceiling(reasons.Count * 1.0 / 2);
            Style reasonStyle = this.FindResource("RB2") as Style;
            // The count is ceil(5 / 2) = 3, so spR1 gets the first three shuffled reasons and spR2
            // the remaining two. Tag keeps each reason's key for Cb_Checked.
            for (int i = 0; i < count; i++)
            {
                RadioButton cb = new RadioButton() { Style = reasonStyle, GroupName = "uninstalls", Content = reasons[i].Content, Tag = reasons[i].Key };
                cb.Checked += Cb_Checked;
                spR1.Children.Add(cb);
            }
            for (int i = count; i < reasons.Count; i++)
            {
                RadioButton cb = new RadioButton() { Style = reasonStyle, GroupName = "uninstalls", Content = reasons[i].Content, Tag = reasons[i].Key };
                cb.Checked += Cb_Checked;
                spR2.Children.Add(cb);
            }

            // The options page is shown before the network call, so the window is usable while the
            // version request is pending.
            this.ChangeUI(UNSTALL_OPTIONS);


            // 查询更新版本
            // 查询客户端更新版本
            HttpClient client = new HttpClient();
            ApiResultCode versionResult = null;
            // Any network or parse failure leaves versionResult null, which leads to the disabled
            // reinstall button below.
            try
            {
                string version = await (await client.GetAsync("http://" + ServiceHost + "/api/v1/version/client/get?type=1&count=1&apptype=1")).Content.ReadAsStringAsync();
                versionResult = JsonConvert.DeserializeObject<ApiResultCode>(version);
            }
            catch (Exception)
            {
            }
            string exefile = Path.Combine(Path.GetDirectoryName(App.UninstallExefilename), "GARLEZO.Pictures.exe");
            // Falls back to 1.0 when the executable is missing, so any server version above 1.0
            // counts as newer.
            Version current = new Version(1, 0);
            if (File.Exists(exefile))
            {
                current = Version.Parse(FileVersionInfo.GetVersionInfo(exefile).ProductVersion);
                clientVersion = current.ToString();
            }

            // Only the first entry is compared; for example, a local 1.2 against a server 1.3
            // enables reinstall and builds the download URL.
            if (versionResult?.Data != null && versionResult.Data.Count > 0 && current < versionResult.Data[0].Version)
            {
                string path = versionResult.Data[0].File;
                if (path.StartsWith("/"))
                {
                    path = path.Substring(1);
                }
                this.downloadUrl = "http://" + ServiceHost + "/" + path;
            }
            else
            {
                this.btnReinstall.IsEnabled = false;
                this.btnReinstall.Content = "已是最新版";
            }

        }

        private void Cb_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedReasonKey = (int)(sender as RadioButton).Tag;
        }

        /// <summary>
        /// Page indices understood by ChangeUI.
        /// </summary>
        private const int APP_CONTINUE = 1;
        private const int UNSTALL_SUCCESS = 2;
        private const int UNSTALL_OPTIONS = 0;
        /// <summary>
        /// Every panel is collapsed first and then only the ones for the requested page are shown;
        /// an unknown index leaves all of them collapsed.
        /// </summary>
        private void ChangeUI(int index)
        {
            this.gridHome1.Visibility = Visibility.Collapsed;
            this.gridHome2.Visibility = Visibility.Collapsed;
            this.rbSaveInfo.Visibility = Visibility.Collapsed;
            this.spHandleHome2.Visibility = Visibility.Collapsed;
            this.spHandleHome1.Visibility = Visibility.Collapsed;
            this.spHome3.Visibility = Visibility.Collapsed;

            switch (index)
            {
                case UNSTALL_OPTIONS:
                    this.gridHome2.Visibility = Visibility.Visible;
                    this.spHandleHome2.Visibility = Visibility.Visible;
                    break;
                case APP_CONTINUE:
                    this.rbSaveInfo.Visibility = Visibility.Visible;
                    this.gridHome1.Visibility = Visibility.Visible;
                    this.spHandleHome1.Visibility = Visibility.Visible;
                    break;
                case UNSTALL_SUCCESS:
                    this.spHome3.Visibility = Visibility.Visible;

                    // 清理覆盖安装的文件
                    string installDir = Path.GetDirectoryName(App.UninstallExefilename);
                    // Only files starting with "unins" whose name without extension is eight
                    // characters are removed, such as "unins000.exe" and "unins000.dat". Files
                    // that can't be deleted are skipped.
                    foreach (var file in Directory.Exists(installDir) ? Directory.GetFiles(installDir, "unins*") : new string[0])
                    {
                        var filename = Path.GetFileNameWithoutExtension(file);
                        if (filename.Length == 8)
                        {
                            try
                            {
                                File.Delete(file);
                            }
                            catch
                            {

                            }
                        }
                    }

                    // 删除升级配置文件
                    DeletePluginUpgradeConfigFile();

                    break;
                default:
                    break;
            }
            this.lastIndex = index;
        }

        /// <summary>
        /// 删除插件自动升级配置文件
        /// </summary>
        private void DeletePluginUpgradeConfigFile()
        {
            // The outer try also covers the folder lookup and path building, so nothing from this
            // cleanup reaches ChangeUI.
            try
            {
                var path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"GARLEZO.Client.Pictures"), "plugin_upgrade.conf");
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 立即卸载。由卸载页面跳转过来。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnGotoUninstall_Click(object sender, RoutedEventArgs e)
        {
            // /RUI is added only when the save-info option is unchecked.
            string param = "/VERYSILENT";
            if (!this.rbSaveInfo.IsChecked.GetValueOrDefault())
            {
                param += " /RUI";
            }
            // The uninstaller is awaited on a worker thread so the UI stays responsive; the report
            // and the success page follow only after it exits.
            await Task.Run(() =>
            {
                Process.Start(App.UninstallExefilename, param).WaitForExit();
            });

            // Status 2 marks a completed uninstall in the report.
            this.CloseType = 2;
            await this.SaveUninstallInfo();
            this.ChangeUI(UNSTALL_SUCCESS);
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Status 0 is also used by cancel and contact.
            this.CloseType = 0;
            await this.SaveUninstallInfo();
            ToCloseUninstall();
        }

        /// <summary>
        /// 中断卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CloseType = 0;
            await this.SaveUninstallInfo();
            ToCloseUninstall();
        }
        /// <summary>
        /// 继续卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToUninstall_Click(object sender, RoutedEventArgs e)
        {
            this.ChangeUI(APP_CONTINUE);
        }

        private async void ToUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // The file name is the last segment of downloadUrl. A file already in the temp folder
            // under that name is reused without downloading.
            var filename = Path.Combine(App.TmpFolderPath, Path.GetFileName(this.downloadUrl));

            // 如果下载失败
            if (!File.Exists(filename))
            {
                if (!Directory.Exists(App.TmpFolderPath))
                {
                    Directory.CreateDirectory(App.TmpFolderPath);
                }

                // The download runs on a worker thread. A non-OK status returns false without
                // creating the file.
                if (!await Task.Run<bool>(async () =>
                    {
                        HttpClient http = new HttpClient();
                        try
                        {
                            var response = await http.GetAsync(this.downloadUrl);
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                var stream = await response.Content.ReadAsStreamAsync();
                                // The installer is written completely before the result is
                                // reported as true.
                                using (var filestream = File.OpenWrite(filename))
                                {
                                    await stream.CopyToAsync(filestream);
                                }
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            // A broken download leaves no part of the installer for a later click to start.
                            File.Delete(filename);
                            return false;
                        }
                    }))
                {
                    // After the message the method goes on, so the window still reports status 1
                    // and closes.
                    MessageBox.Show("下载安装包失败，请自行打开官网下载。");
                }
            }

            // Starts the installer if it is present, whether it was just downloaded or left from
            // an earlier run.
            if (File.Exists(filename))
            {
                Process.Start(filename);
            }
            this.CloseType = 1;
            await this.SaveUninstallInfo();

            ToCloseUninstall();
        }

        private async void ToConnectCS_Click(object sender, RoutedEventArgs e)
        {
            WeChat cs = new WeChat();
            cs.Call();
            // Reported with the same status as a plain close.
            this.CloseType = 0;
            await this.SaveUninstallInfo();
            ToCloseUninstall();
        }
        /// <summary>
        /// Runs on Checked and records the key, so RB2_Click can tell that the button was already
        /// selected.
        /// </summary>
        private void RB2_Checked(object sender, RoutedEventArgs e)
        {
            this.lastkey = (int)(sender as RadioButton).Tag;
        }

        /// <summary>
        /// A click on the button that is already checked clears it and marks the event handled,
        /// which keeps the RadioButton from checking itself again. A click on any other button
        /// falls through to normal checking.
        /// </summary>
        private void RB2_Click(object sender, MouseButtonEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            int key = (int)rb.Tag;
            if (key == this.lastkey)
            {
                this.lastkey = null;
                rb.IsChecked = false;
                e.Handled = true;
            }
        }

        private void ToCloseUninstall()
        {
            this.Close();
        }

        /// <summary>
        /// "error" in the service reply maps to Code; Data is the version list, of which only the
        /// first entry is read.
        /// </summary>
        public class ApiResultCode
        {
            [JsonProperty("error")]
            public int Code { get; set; }
            public List<UpgradeModel> Data { get; set; }
        }

        public class UpgradeModel
        {
            [JsonProperty("version")]
            public Version Version { get; set; }

            [JsonProperty("log")]
            public string Log { get; set; }

            [JsonProperty("must")]
            public bool IsMust { get; set; }

            [JsonProperty("file")]
            public string File { get; set; }

            public string Size { get; set; }
            public bool TestMode { get; set; }
            public long UpdateTime { get; set; }
            public string Software { get; set; }
            public string OsVersion { get; set; }
        }

        /// <summary>
        /// Guards SaveUninstallInfo so that only one report is sent, whichever button comes first.
        /// </summary>
        private bool called = false;
        private async Task SaveUninstallInfo()
        {
            if (called)
            {
                return;
            }

            // Set before the await, so a second button press during the POST returns at once
            // instead of posting again.
            called = true;

            UninstallInfoModel model = new UninstallInfoModel()
            {
                ClientVersion = this.clientVersion,
                Status = this.CloseType,
                UserId = this.userid,
                Username = this.username,
                DurationOfReason = (int)this.reasonDuration.TotalSeconds,
                DurationOfSelect = (int)this.selectDuration.TotalSeconds,
                Data = string.Format("{{\"selected\": {0}}}", this.selectedReasonKey)
            };

            HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "User-Agent", "uninstall" } } };
            try
            {
                // The response is not read and errors are swallowed, so closing goes ahead even
                // without a network connection.
                await client.PostAsync("http://" + ServiceHost + "/api/v1/aaa/uninstall/info", new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"));
            }
            catch (Exception)
            {
            }
        }
    }
}
