/*
 * Double-clicking the preview with the left button opens PreviewWnd as a modal child of this
 * window with the current preview image. Its title is the last progress text, or a fixed
 * completion label when none is set.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using GARLEZO.Video.Lib.Services.WebItems;
using GARLEZO.Video.Views.UCs;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Video.Views.Wnds
{
    public partial class TaskDetailWnd
    {
        private void imgPreview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A single click, or a double-click with another button, does nothing.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                var pvw = new PreviewWnd();
                pvw.Owner = this;
                pvw.RedayImage = currentPreviewFrameImage;
                pvw.Title = currentPreviewProcess ?? "已完成";
                pvw.ShowDialog();
            }
        }
    }
}
