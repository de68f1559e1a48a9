/*
 * Shows a version and its log, downloads the installer into the app data folder, starts it, then
 * exits the application. Version info comes from the properties, or from UpgradeInfo when IsMust
 * is null. Any IsMust value other than false marks the upgrade as mandatory and hides the skip
 * button. An installer already on disk is started right away; otherwise the upgrade button starts
 * an async download. When the download ends, a failure restores the buttons and a success launches
 * the installer. When the window is opened from a notification for a mandatory upgrade, closing is
 * refused until installation begins.
 */
using static GARLEZO.Basic.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// UpgradeWnd.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeWnd : Window, IUpgradeWnd
    {
        public bool? IsMust { get; set; }

        public string Log { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Derived from Version: for example, Version 2.1 gives Setup2.1.exe in LocalAppData. The
        /// same path is checked on load, downloaded to and launched.
        /// </summary>
        public string InstallPkgFilename { get => Path.Combine(Application.Current.GetApp().LocalAppData, "Setup" + Version + ".exe"); }

        public string DownloadFile { get; set; }

        public event EventHandler NoSetup;

        public bool IsFromNotify { get; set; }

        bool allowClose = false;

        public UpgradeWnd()
        {
            InitializeComponent();
            this.KeepMeActive();
            Loaded += UpgradeWnd_Loaded;
            Closing += UpgradeWnd_Closing;
        }

        private void UpgradeWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsFromNotify)
            {
                if (IsMust == true)
                {
                    // allowClose is set only in InstallBtn_Click just before Close, so the user
                    // cannot close a mandatory window opened from a notification.
                    if (!allowClose)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        private async void UpgradeWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsMust == null)
            {
                Log = UpgradeInfo.Log;
                Version = UpgradeInfo.NewVersion;
                DownloadFile = UpgradeInfo.DownloadUrl;
            }
            if (IsMust != false)
            {
                Title += "[重大]";
                btnNoSetup.Visibility = Visibility.Collapsed;
            }

            txtLog.Text = Log;
            txtVersion.Text = Version;

            if (File.Exists(InstallPkgFilename))
            {
                //直接安装
                InstallBtn_Click();
            }
            // Checks up to three times, five seconds apart, for a main window implementing
            // IMainWnd. Once one is found, this window stops being topmost and is owned by it.
            for (int i = 0; i < 3; i++)
            {
                await Task.Delay(5000);
                if (Application.Current?.MainWindow is IMainWnd)
                {
                    Topmost = false;
                    Owner = Application.Current.MainWindow;
                    break;
                }
            }
        }

        private void UpgradeBtn_Click(object sender, RoutedEventArgs e)
        {
            btnUpgrade.Visibility = Visibility.Collapsed;
            btnNoSetup.Visibility = Visibility.Collapsed;
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += Web_DownloadFileCompleted;
            webClient.DownloadProgressChanged += Web_DownloadProgressChanged;
            webClient.DownloadFileAsync(new Uri(ConstText.DefaultAliyunHost + DownloadFile), InstallPkgFilename);
            pb.Visibility = Visibility.Visible;
        }

        private void Web_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Dispatcher.Invoke runs the text update on the UI thread, whichever thread raises the
            // event.
            this.Dispatcher.Invoke(() =>
            {
                pb.Text = e.ProgressPercentage.ToString() + "%";
            });
        }

        private void Web_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(()=> {
                pb.Visibility = Visibility.Collapsed;
                if (IsMust != true)
                {
                    btnNoSetup.Visibility = Visibility.Visible;
                }
                if (e.Error != null || e.Cancelled)
                {
                    // The partial file is deleted so a later load does not find it and launch it
                    // as a complete installer.
                    try { File.Delete(InstallPkgFilename); } catch (Exception) { }
                    btnUpgrade.Visibility = Visibility.Visible;
                    return;
                }
                InstallBtn_Click();
            }));
        }

        private void BtnNoSetup_Click(object sender, RoutedEventArgs e)
        {
            NoSetup?.Invoke(this, EventArgs.Empty);
            Close();
        }

        private void InstallBtn_Click()
        {
            try
            {
                System.Diagnostics.Process.Start(InstallPkgFilename);
            }
            catch (Exception)
            {
                // On failure the window stays open and shows the path, so the installer can be run
                // by hand.
                MsgBoxEx.ShowMsg(this, "启动更新安装包发生异常，可联系客服或手动定位安装包自行安装。\n" + InstallPkgFilename);
                return;
            }
            // After a successful launch, the singleton is released and the close guard is lifted
            // so Close succeeds, then the application shuts down.
            Application.Current.ExitSingleton();
            allowClose = true;
            Close();
            Application.Current.Shutdown();
        }

        void IUpgradeWnd.Show()
        {
            Show();
        }
    }
}
