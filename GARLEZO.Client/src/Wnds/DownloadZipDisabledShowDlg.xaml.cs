/*
 * Shown to a sub-account that is not allowed to download source files. Its copy button puts the
 * current user name and step-by-step instructions for granting that permission on the clipboard,
 * then closes the dialog with DialogResult true.
 */
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Renders.Services.Extends;
using System.Linq;
using System.Windows;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class DownloadZipDisabledShowDlg : Window
    {
        public DownloadZipDisabledShowDlg()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void CopyToBtn_Click(object sender, RoutedEventArgs e)
        {
            // The lines are joined with \r\n, so the pasted text keeps its line breaks.
            GARLEZO.Basic.Services.Shell.Clipboard.Copy(string.Concat(
              $"子账号：{Application.Current.GetApp().GetUserName()}",
              $"\r\n需要开通的权限：允许下载源文件",
              $"\r\n开通权限步骤：",
              $"\r\n1、使用主账号登录客户端，鼠标左键点击至\"用户中心\" 下的\"子账号管理\"界面，找到需要修改权限的子账号",
              $"\r\n2、鼠标左键点击\"操作\"按钮，在页面下方勾选\"允许下载 源文 件\"，点击\"确定\"后即可开通"
            ));
            this.DialogResult = true;
        }
    }
}
