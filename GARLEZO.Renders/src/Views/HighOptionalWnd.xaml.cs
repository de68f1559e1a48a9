/*
 * Lets the user view and change the transfer settings kept in static members: a custom IP and
 * port, the maximum item count per transfer for downloads, zip downloads and uploads, and whether
 * transfer progress is hidden. At most one instance is open through ShowMe, and the static field
 * is cleared when the window closes. Loading fills the controls from the current values, and the
 * button writes them back and closes the window.
 */
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Renders.Views
{
    public partial class HighOptionalWnd : Window
    {
        /// <summary>
        /// Holds the open instance. It is reset to null on Closed, so the next ShowMe builds a new
        /// window instead of reusing a closed one.
        /// </summary>
        private static HighOptionalWnd StaticHighOptionalWnd;
        public HighOptionalWnd()
        {
            InitializeComponent();
            Loaded += HighOptionalWnd_Loaded;

            this.Closed += HighOptionalWnd_Closed;
        }

        private void HighOptionalWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtCustomIP.Text = IpLocker.Ip ?? "";
            this.txtCustomPort.Text = IpLocker.Port ?? "";
            txtDownload.Text = DownloadFrame.OneTransferMaxItemCount.ToString();
            txtDnldZip.Text = DownloadZip.OneTransferMaxItemCount.ToString();
            txtUpload.Text = UploadTask.OneTransferMaxItemCount.ToString();
            ckShow.IsChecked = TransferItemBase.HideTransferProcess;
        }

        private void HighOptionalWnd_Closed(object sender, System.EventArgs e)
        {
            StaticHighOptionalWnd = null;
        }

        internal static void ShowMe()
        {
            // Show is not modal, so calling this again while the window is open re-shows the same
            // instance.
            if (StaticHighOptionalWnd == null) StaticHighOptionalWnd = new HighOptionalWnd();
            StaticHighOptionalWnd.Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty box stores null rather than an empty string, and Loaded shows null as "".
            if (string.IsNullOrEmpty(this.txtCustomIP.Text))
            {
                IpLocker.Ip = null;
            }
            else
            {
                IpLocker.Ip = this.txtCustomIP.Text;
            }
            if (string.IsNullOrEmpty(this.txtCustomPort.Text))
            {
                IpLocker.Port = null;
            }
            else
            {
                IpLocker.Port = this.txtCustomPort.Text;
            }

            // TryParse always overwrites these starting values, setting them to 0 when parsing
            // fails.
            int uploadVal = 3;
            int downloadVal = 3;
            int dnldVal = 3;
            // Non-numbers such as "abc" fail to parse, and "0" or "-2" fail the positive check.
            // Either case shows a message and returns with the window still open. The IP and port
            // above are already stored at that point.
            if (!int.TryParse(txtUpload.Text, out uploadVal) || uploadVal <= 0)
            {
                MessageBox.Show("上传线路数异常");
                return;
            }
            if (!int.TryParse(txtDownload.Text, out downloadVal) || downloadVal <= 0)
            {
                MessageBox.Show("下载帧线路数异常");
                return;
            }
            if (!int.TryParse(txtDnldZip.Text, out dnldVal) || dnldVal <= 0)
            {
                MessageBox.Show("下载包线路数异常");
                return;
            }

            DownloadFrame.OneTransferMaxItemCount = downloadVal;
            DownloadZip.OneTransferMaxItemCount = dnldVal;
            UploadTask.OneTransferMaxItemCount = uploadVal;
            // An indeterminate (null) checkbox state is stored as false.
            TransferItemBase.HideTransferProcess = ckShow.IsChecked.GetValueOrDefault();

            Close();
        }
    }
}
