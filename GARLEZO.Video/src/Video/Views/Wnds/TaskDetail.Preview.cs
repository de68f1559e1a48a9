/*
 * Shows a preview for the frame selected in dtFrameList. MainList_SelectionChanged branches on the
 * frame's status. Status 5 frames preview a local output file, or download the main output file
 * first. Status 4 frames, and light-job frames at status 0 with light status 4, ask the server for
 * a snapshot, at most once per 10 seconds. currentPreviewFrameId is the shared state that every
 * asynchronous result is checked against, so results for a frame no longer selected are dropped.
 * Local images go through PreviewImage, which reads the pixel size on the first load and later
 * decodes scaled to fit 1024x768 through ChangeCurrentPreview.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Services;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using GARLEZO.Video.Lib.Services.WebItems;
using GARLEZO.Video.Views.UCs;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GARLEZO.Video.Views.Wnds
{
    public partial class TaskDetailWnd
    {
        /// <summary>
        /// Lower-case extensions; callers lower-case the file's extension first, so ".PNG" also
        /// matches.
        /// </summary>
        private static string[] canpreviewextarr = new string[] { ".png", ".jpg", ".bmp", ".ico", ".jpeg", ".tif", ".tiff" };
        /// <summary>
        /// Null while no row is selected; it is reset at the start of every selection change.
        /// </summary>
        private long? currentPreviewFrameId = null;
        /// <summary>
        /// Starts at MinValue so the first snapshot request is never throttled; both server
        /// branches share it.
        /// </summary>
        private DateTime lastGetPreviewTime = DateTime.MinValue;

        private void GetPreviewImageItem_Errored(object sender, Basic.Services.WebApis.ApiEventArgs<ApiResultBasic<PreviewDataModel>> e)
        {

        }

        private void GetPreviewImageItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<ApiResultBasic<PreviewDataModel>> e)
        {
            // A completion for a frame that is no longer selected is discarded.
            if ((sender as GetPreviewImageItem).FrameId == currentPreviewFrameId)
            {
                // Snapshort carries the image as Base64; it is decoded before the switch to the UI
                // thread, and null or empty leaves only the text to update.
                var data = string.IsNullOrEmpty(e.ResultData.Data.Snapshort) ? null : Convert.FromBase64String(e.ResultData.Data.Snapshort);
                this.Dispatcher.Invoke(() =>
                {
                    // Only an exact empty string keeps the earlier progress text; a null Progress
                    // still replaces it.
                    if (e.ResultData.Data.Progress != string.Empty)
                    {
                        currentPreviewProcess = e.ResultData.Data.Progress;
                    }
                    if (!string.IsNullOrEmpty(e.ResultData.Data.Snapshort))
                    {
                        // The decoded snapshot is also kept in currentPreviewFrameImage, so a
                        // double-click opens the same picture in PreviewWnd.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = new MemoryStream(data);
                        image.EndInit();
                        currentPreviewFrameImage = image;
                        imgPreview.Source = image;
                        imgPreview.Visibility = Visibility.Visible;
                        imgPreviewText.Visibility = Visibility.Hidden;
                        imgPreviewText.Text = "";
                    }
                    else
                    {
                        // With no snapshot, the progress text is shown in place of the image.
                        imgPreviewText.Text = currentPreviewProcess;
                    }
                });
            }
        }

        /// <summary>
        /// Runs as async void, so callers continue before the image is loaded; every step runs on
        /// the UI thread because it resumes after the await on the caller's context.
        /// </summary>
        private async void PreviewImage(string filename)
        {
            // The previous image reference is dropped and a collection is forced before the next
            // file is decoded.
            if (currentPreviewFrameImage != null)
            {
                currentPreviewFrameImage = null;
                GC.Collect();
            }
            string ext = Path.GetExtension(filename).ToLower();
            if (canpreviewextarr.Contains(ext))
            {
                try
                {
                    imgPreview.Source = null;
                    // The control is cleared and the method yields for 120 ms before the new file
                    // is decoded.
                    await System.Threading.Tasks.Task.Delay(120);
                    // After the first local image, currentWidth and currentHeight are not read
                    // again, so later files are scaled with the first file's ratio.
                    if (isinitedsize)
                    {
                        // ChangeCurrentPreview reads the path from imgPreview.Tag, so Tag is set
                        // to the new file first.
                        imgPreview.Tag = filename;
                        ChangeCurrentPreview();
                    }
                    else
                    {
                        // The first load decodes at full size only to learn PixelWidth and
                        // PixelHeight, and that full-size image is what gets shown.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(filename, UriKind.RelativeOrAbsolute);
                        image.EndInit();
                        currentHeight = image.PixelHeight;
                        currentWidth = image.PixelWidth;
                        currentPreviewFrameImage = image;
                        isinitedsize = true;
                    }
                    // Tag keeps the path so ChangeCurrentPreview and imgPreview_ImageFailed can
                    // decode the file again.
                    imgPreview.Source = currentPreviewFrameImage;
                    imgPreview.Tag = filename;
                    imgPreview.Visibility = Visibility.Visible;
                    imgPreviewText.Visibility = Visibility.Hidden;
                    imgPreviewProgress.Visibility = Visibility.Hidden;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                if (ext == ".tga")
                {
                    UnablePreviewFromLanguage();
                }
                else
                {
                    UnablePreviewFromLanguage();
                }
            }
        }


        /// <summary>
        /// Replaces the image with a message. The default key gives the generic unable-to-preview
        /// text. Only an empty key, which MainList_SelectionChanged passes when nothing is
        /// selected, shows notip.
        /// </summary>
        private void UnablePreviewFromLanguage(string languageKey = "TaskDetail.Unable2Preview")
        {
            imgPreview.Source = null;
            imgPreview.Visibility = Visibility.Hidden;
            imgPreviewText.Visibility = Visibility.Visible;
            imgPreviewText.Text = LanguageS.GetConstText(languageKey);
            imgPreviewProgress.Visibility = Visibility.Hidden;
            if (languageKey == string.Empty)
            {
                notip.Visibility = Visibility.Visible;
            }
            else
            {
                notip.Visibility = Visibility.Hidden;
            }
        }

        private async void MainList_SelectionChanged(object sender, EventArgs e)
        {
            // Cleared first, so a snapshot or download callback still pending for the previous
            // frame fails its id check.
            currentPreviewFrameId = null;
            if (dtFrameList.SelectedIndex == -1)
            {
                UnablePreviewFromLanguage(string.Empty);
                return;
            }
            notip.Visibility = System.Windows.Visibility.Hidden;
            FrameVM vm = dtFrameList.SelectedItem as FrameVM;
            currentPreviewFrameId = vm.Id;
            // For Status 5 the preview comes from the frame's output files, either local or
            // downloaded now.
            if (vm.Status == 5)
            {
                if (vm.FileList == null || vm.FileList.Count == 0)
                {
                    UnablePreviewFromLanguage("TaskDetail.Unoutput");
                    return;
                }
                imgPreviewProgress.Visibility = Visibility.Visible;

                // The first output file already present in DownloadDir decides the result. If a
                // sibling with ".dl" appended also exists, loading text is shown instead of the
                // image.
                foreach (var file in vm.FileList)
                {
                    string localsavepath = Path.Combine(vm.DownloadDir, Path.GetFileName(file.Name));
                    if (File.Exists(localsavepath))
                    {
                        if (File.Exists(localsavepath + ".dl"))
                        {
                            imgPreview.Visibility = System.Windows.Visibility.Hidden;
                            imgPreviewText.Text = LanguageS.GetConstText("LoadingText");
                        }
                        else
                        {
                            PreviewImage(localsavepath);
                        }
                       
                        // Stops after the first local match, whether it was previewed or left at
                        // loading text.
                        return;
                    }
                }
                imgPreview.Visibility = System.Windows.Visibility.Hidden;
                imgPreviewText.Text = LanguageS.GetConstText("LoadingText");
                // No output file is local yet: DownloadMgr picks the main file, and an index of -1
                // leaves the loading text on screen.
                var mainFileIndex = await DownloadMgr.GetMainFileName(RenderModel.Id, vm);
                if (mainFileIndex == -1)
                {
                    return;
                }
                var mainFile = vm.FileList[mainFileIndex];
                var prevImageFilename = Path.Combine(vm.DownloadDir, Path.GetFileName(mainFile.Name));
                // Only image types are downloaded for preview; any other main file shows the
                // unable message.
                if (canpreviewextarr.Contains(Path.GetExtension(prevImageFilename).ToLower()))
                {
                    // The completion callback receives the frame id. It previews the file only if
                    // that frame is still selected, switching to the UI thread. It also sets the
                    // completion label that PreviewWnd uses as its title.
                    DownloadMgr.NewDownload(mainFile.Name, vm.Id, vm.TaskId, prevImageFilename, mainFile.Size, RenderModel.Owner, RenderModel.ShowId, RenderModel.DataCenter, false, frameId =>
                    {
                        if (currentPreviewFrameId == frameId)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                currentPreviewProcess = LanguageS.GetConstText("TaskDetail.CompletePreview");
                                PreviewImage(prevImageFilename);
                            });
                        }
                    }, RenderModel.Server);
                }
                else
                {
                    UnablePreviewFromLanguage();
                }

            }
            else if (vm.LightJobFrame == 1 && vm.Status == 0 && vm.LightJobStatus == 4)
            {
                // With a shared 10-second window, a request at t=0 s followed by a selection at
                // t=7 s is refused with the unable-preview text, and one at t=12 s is sent.
                if (DateTime.Now - lastGetPreviewTime < TimeSpan.FromSeconds(10))
                {
                    UnablePreviewFromLanguage("TaskDetail.UnablePreview");
                    imgPreviewText.Visibility = Visibility.Visible;
                    imgPreviewText.Text = LanguageS.GetConstText("TaskDetail.UnablePreview");
                    return;
                }
                lastGetPreviewTime = DateTime.Now;

                imgPreview.Visibility = System.Windows.Visibility.Hidden;
                imgPreviewText.Visibility = System.Windows.Visibility.Visible;
                imgPreviewText.Text = LanguageS.GetConstText("TaskDetail.BuildLightPreview");
                // FrameId tags the request so GetPreviewImageItem_Complated can compare it with
                // the current selection.
                var item = new GetPreviewImageItem() { FrameId = (long)currentPreviewFrameId };

                // Light-job frames use the light job id and DLLightTaskId, whereas the status 4
                // branch uses JobId and DLTaskId.
                item.SendData = new PreviewModel()
                {
                    jobid = RenderModel.LightJobId,
                    frametaskid = vm.DLLightTaskId
                };
                item.DataCenter = RenderModel.DataCenter;
                item.Complated += GetPreviewImageItem_Complated;
                item.Start();
            }
            else if (vm.Status == 4)
            {
                if (DateTime.Now - lastGetPreviewTime < TimeSpan.FromSeconds(10))
                {
                    UnablePreviewFromLanguage("TaskDetail.UnablePreview");
                    return;
                }
                lastGetPreviewTime = DateTime.Now;

                imgPreview.Visibility = System.Windows.Visibility.Hidden;
                imgPreviewText.Visibility = System.Windows.Visibility.Visible;
                imgPreviewText.Text = LanguageS.GetConstText("TaskDetail.BuildPreview");
                // Cast is valid because currentPreviewFrameId was set from vm.Id above.
                var item = new GetPreviewImageItem() { FrameId = (long)currentPreviewFrameId };
                item.SendData = new PreviewModel()
                {
                    jobid = RenderModel.JobId,
                    frametaskid = vm.DLTaskId
                };
                item.DataCenter = RenderModel.DataCenter;
                item.Errored += GetPreviewImageItem_Errored;
                item.Complated += GetPreviewImageItem_Complated;
                item.Start();
            }
            else
            {
                // Every other combination of status values ends here with the error-preview text.
                UnablePreviewFromLanguage("TaskDetail.ErrorPreview");
            }
        }

        /// <summary>
        /// Decodes the file in Tag again at a size that fits 1024x768 and reassigns it as the
        /// source.
        /// </summary>
        private void imgPreview_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ChangeCurrentPreview();
            imgPreview.Source = currentPreviewFrameImage;
          
        }

        /// <summary>
        /// Pixel size of the first local image loaded, used as the basis for ChangeCurrentPreview's
        /// scale.
        /// </summary>
        private int currentWidth;
        private int currentHeight;
        /// <summary>
        /// Latest progress or status text; it fills the preview text and is the PreviewWnd title.
        /// </summary>
        private string currentPreviewProcess;

        /// <summary>
        /// Uses one scale factor, the smaller of the width and height ratios, for both sides. A
        /// 1920x1080 image gives 0.533 and 0.711, so both sides use 0.533 and decode to 1024x576.
        /// An 800x600 image gives 1.28 for both and is decoded up to 1024x768.
        /// </summary>
        private void ChangeCurrentPreview()
        {
            double scalew = 1024.0 / currentWidth;
            double scaleh = 768.0 / currentHeight;
            if (scaleh != scalew)
            {
                if (scaleh > scalew)
                {
                    scaleh = scalew;
                }
                else
                {
                    scalew = scaleh;
                }
            }
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // Setting both decode dimensions fixes the exact decoded size instead of letting one
            // side follow the aspect ratio.
            image.DecodePixelWidth = (int)(currentWidth * scalew);
            image.DecodePixelHeight = (int)(currentHeight * scaleh);
            image.UriSource = new Uri((string)imgPreview.Tag, UriKind.RelativeOrAbsolute);
            image.EndInit();
            currentPreviewFrameImage = image;
        }
    }
}
