using System.Timers;
using System.Windows.Media.Imaging;

namespace GARLEZO.Video.Views.Wnds
{
    /// <summary>
    /// Interaction logic for TaskDetailWnd.xaml
    /// </summary>
    public partial class TaskDetailWnd
    {
        /// <summary>
        /// This timer is only created for tasks polled every 20 seconds; it stays null otherwise.
        /// </summary>
        private Timer timer;
        private BitmapSource currentPreviewFrameImage;
    }
}
