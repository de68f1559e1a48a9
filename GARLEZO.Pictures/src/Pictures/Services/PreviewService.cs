/*
 * Wraps three remote preview requests and one local file read for a render task. Each request
 * method builds a new request item, relays its Errored and completion events through this
 * service's own events with the service as sender, and then starts it. Results arrive only through
 * those events, so callers subscribe before calling. LoadLocalFile instead returns a bitmap
 * directly, or null when there is no readable preview image.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Picture.Lib.Services;
using GARLEZO.Picture.Lib.Services.WebItems;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace GARLEZO.Pictures.Services
{
    /// <summary>
    /// 画面预览服务封装
    /// </summary>
    public class PreviewService
    {
        #region 事件

        /// <summary>
        /// One shared event pair per request type serves every call. Overlapping requests of the
        /// same type report through the same handlers and are told apart only by their event data.
        /// </summary>
        public event EventHandler<ApiEventArgs<ApiResultBasic<RenderProcessModel>>> GetRenderFrameErrored;
        public event EventHandler<ApiEventArgs<ApiResultBasic<RenderProcessModel>>> GetRenderFrameCompleted;
        public event EventHandler<ApiEventArgs<ApiResultBasic<Dictionary<string, string>>>> GetPreviewSnapshotErrored;
        public event EventHandler<ApiEventArgs<ApiResultBasic<Dictionary<string, string>>>> GetPreviewSnapshotCompleted;
        public event EventHandler<ApiEventArgs<ApiResultBasic<PanoramaPreviewResult>>> GetPanoramaPreviewErrored;
        public event EventHandler<ApiEventArgs<ApiResultBasic<PanoramaPreviewResult>>> GetPanoramaPreviewCompleted;

        #endregion

        /// <summary>
        /// 获取渲染帧列表（区块模式）
        /// </summary>
        public void GetRenderFrames(long taskId, int server, int frameIndex)
        {
            var item = new GetRenderFrameItem
            {
                RenderTaskId = taskId,
                FrameIndex = frameIndex,
                Server = server
            };

            // Handlers are attached before Start so that a result raised by Start is still
            // relayed.
            item.Errored += (s, e) => GetRenderFrameErrored?.Invoke(this, e);
            item.Complated += (s, e) => GetRenderFrameCompleted?.Invoke(this, e);

            item.Start();
        }

        /// <summary>
        /// 获取预览快照（单图模式）
        /// </summary>
        public void GetPreviewSnapshot(long taskId, string image, int server, int dataCenter)
        {
            var item = new GetPreviewSnapshotItem
            {
                SendData =
                {
                    RenderTaskId = taskId,
                    Image = image
                },
                Server = server,
                DataCenter = dataCenter,
            };

            item.Errored += (s, e) => GetPreviewSnapshotErrored?.Invoke(this, e);
            item.Complated += (s, e) => GetPreviewSnapshotCompleted?.Invoke(this, e);

            item.Start();
        }

        /// <summary>
        /// 直接读取本地预览图片（主控端文件夹）
        /// </summary>
        public BitmapSource LoadLocalFile(ITaskVM task)
        {
            if (task.FileList == null || task.FileList.Count == 0)
                return null;

            // Only the first entry of FileList is used for the preview path.
            var filePath = DownloadMgr.CalcSavePath(task, task.FileList[0], false, false, true, null);
            if (filePath == null || !File.Exists(filePath))
                return null;

            var ext = Path.GetExtension(filePath).ToLower();
            // ToLower makes the extension check ignore case. Any other extension, such as .gif or
            // .tif, returns null without trying to decode.
            if (ext == ".png" || ext == ".jpg" || ext == ".bmp" || ext == ".ico" || ext == ".jpeg")
            {
                try
                {
                    using (var fileStream = File.OpenRead(filePath))
                    using (var binaryReader = new BinaryReader(fileStream))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        // The whole file is copied into memory, and with OnLoad the image is
                        // decoded at EndInit. The returned bitmap therefore needs no open file
                        // once the using blocks close it.
                        image.StreamSource = new MemoryStream(binaryReader.ReadBytes((int)fileStream.Length));
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        // Freezing lets the bitmap be used from threads other than the one that
                        // loaded it.
                        image.Freeze();
                        return image;
                    }
                }
                catch
                {
                    // Any failure to read or decode is turned into null, the same result as a
                    // missing file.
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取全景预览
        /// </summary>
        public void GetPanoramaPreview(long taskId, int frameIndex)
        {
            var item = new GetPanoramaPreviewItem
            {
                SendData =
                {
                    TaskId = taskId,
                    Type = "Render",
                    FrameIndex = frameIndex
                }
            };

            item.Errored += (s, e) => GetPanoramaPreviewErrored?.Invoke(this, e);
            item.Complated += (s, e) => GetPanoramaPreviewCompleted?.Invoke(this, e);

            item.Start();
        }
    }
}
