/*
 * Shows a new version number and its change log, set through NewVersion and LogContent before the
 * window loads. Both buttons close the dialog with DialogResult true, so the caller tells them
 * apart by ClosedMode: 1 for upgrade, 2 for the other button, and 0 if the window was closed any
 * other way.
 */
using GARLEZO.Basic.Services.Extends;
using System.Windows;
using System.Windows.Media.Effects;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// UpgradeTipWnd.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeTipWnd : Window
    {
        public string NewVersion { get; set; }

        public string LogContent { get; set; }

        public int ClosedMode { get; set; }

        public UpgradeTipWnd()
        {
            InitializeComponent();
            Loaded += UpgradeTipWnd_Loaded;
        }

        private void UpgradeTipWnd_Loaded(object sender, RoutedEventArgs e)
        {
            txtVersion.Text = NewVersion;
            txtLog.Text = LogContent;
        }

        private void UpgradeBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            ClosedMode = 1;
        }

        private void BtnNoSetup_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            ClosedMode = 2;
        }
    }
}
