/*
 * Dialog that sets one sub-user's zip-download permission. The yes option is preselected when
 * CanDownloadZip is false. Confirming sends "DisabledDownloadZip" for yes and an empty string
 * otherwise, and the dialog closes once the request completes.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Profiles;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// SubuserPermissionWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SubuserPermissionWnd : Window
    {
        public long UserId { get; set; }

        public bool CanDownloadZip { get; set; }

        public SubuserPermissionWnd()
        {
            InitializeComponent();
            this.Loaded += SubuserPermissionWnd_Loaded;
        }

        private void SubuserPermissionWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (CanDownloadZip)
                rbNo.IsChecked = true;
            else
                rbYes.IsChecked = true;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = new ChangeSubuserPermisionItem()
            {
                SendData = new ChangeSubuserPermisionModel()
                {
                    SubAccountId = UserId,
                    Permission = rbYes.IsChecked == true ? "DisabledDownloadZip" : ""
                }
            };
            item.Complated += ChangeSubuserPermisionItem_Complated;
            item.Start();
        }

        private void ChangeSubuserPermisionItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.DialogResult = true;
            });
        }
    }
}
