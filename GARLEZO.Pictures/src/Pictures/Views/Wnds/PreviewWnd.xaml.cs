using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Pictures.Services;
using GARLEZO.Pictures.ViewModels.Tasks;
using GARLEZO.Pictures.Views.UCs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// Preview of a task's image: the downloaded result when it is on disk, else a snapshot of the
    /// rendering image from the service, taken again every minute while the window is open.
    /// </summary>
    public partial class PreviewWnd : Window
    {
        internal TaskVM CurrentModel { get; set; }

        private readonly PreviewService previewService = new PreviewService();
        private readonly ImageCacheManager imageCache = new ImageCacheManager();
        private readonly RefreshTimerManager refreshTimer = new RefreshTimerManager();

        public PreviewWnd()
        {
            InitializeComponent();
            previewService.GetPreviewSnapshotCompleted += PreviewService_GetPreviewSnapshotCompleted;
            previewService.GetPreviewSnapshotErrored += PreviewService_GetPreviewSnapshotErrored;
            refreshTimer.TimerTick += (s, e) => txtCountdown.Text = $"{refreshTimer.CountdownSeconds}秒后刷新";
            refreshTimer.RefreshTriggered += (s, e) => RequestSnapshot();
            this.Loaded += PreviewWnd_Loaded;
            this.Closed += (s, e) =>
            {
                refreshTimer.Dispose();
                imageCache.Clear();
            };
        }

        private void PreviewWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (CurrentModel == null)
            {
                txtStatus.Text = "无预览";
                btnRefresh.IsEnabled = false;
                return;
            }
            this.Title = "预览 - " + CurrentModel.ShowId;
            if (CurrentModel.Status == TaskStatus.Downloaded)
            {
                var local = previewService.LoadLocalFile(CurrentModel);
                if (local != null)
                {
                    imageCache.CacheSingleImage(local);
                    IMG.Source = local;
                    txtStatus.Text = "已下载的成图";
                    btnRefresh.IsEnabled = false;
                    return;
                }
            }
            RequestSnapshot();
            if (CurrentModel.Status == TaskStatus.Rendering)
            {
                refreshTimer.Start();
            }
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            RequestSnapshot();
            if (refreshTimer.IsRunning)
            {
                refreshTimer.Start();
            }
        }

        private void RequestSnapshot()
        {
            txtStatus.Text = "正在获取预览...";
            previewService.GetPreviewSnapshot(CurrentModel.Id, CurrentModel.renderoutputfilename, CurrentModel.Server, CurrentModel.DataCenter);
        }

        private void PreviewService_GetPreviewSnapshotCompleted(object sender, ApiEventArgs<ApiResultBasic<Dictionary<string, string>>> e)
        {
            string snapshot = null, progress = null;
            e.ResultData.Data?.TryGetValue("snapshot", out snapshot);
            e.ResultData.Data?.TryGetValue("progress", out progress);
            var image = DecodeImage(snapshot);
            Dispatcher.Invoke(() =>
            {
                if (image == null)
                {
                    txtStatus.Text = "暂无预览画面";
                    return;
                }
                imageCache.CacheSingleImage(image);
                IMG.Source = image;
                txtStatus.Text = string.IsNullOrEmpty(progress) ? "渲染中" : "渲染进度：" + progress;
            });
        }

        private void PreviewService_GetPreviewSnapshotErrored(object sender, ApiEventArgs<ApiResultBasic<Dictionary<string, string>>> e)
        {
            Dispatcher.Invoke(() =>
            {
                // The last image stays on screen.
                txtStatus.Text = "获取预览失败：" + e.ResultData?.GetErrorMsg();
            });
        }

        /// <summary>
        /// The snapshot is a base64 image (a "data:image/...;base64," prefix is allowed); null when
        /// it is missing or cannot be read.
        /// </summary>
        private static BitmapSource DecodeImage(string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return null;
            }
            try
            {
                var comma = base64.IndexOf(',');
                var bytes = Convert.FromBase64String(comma >= 0 ? base64.Substring(comma + 1) : base64);
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
