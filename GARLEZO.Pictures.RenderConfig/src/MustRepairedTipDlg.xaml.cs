/*
 * Modal prompt that shows how many items must be repaired, and closes with a true DialogResult
 * when the user chooses to go repair them.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// MustRepairedTipDlg.xaml 的交互逻辑
    /// </summary>
    public partial class MustRepairedTipDlg : Window
    {
        /// <summary>
        /// Set this before the dialog is shown, because it is copied into the text box only once,
        /// on Loaded.
        /// </summary>
        public int RepairedCount { get; set; }

        public MustRepairedTipDlg()
        {
            InitializeComponent();
            this.Loaded += MustRepairedTipDlg_Loaded;
        }

        private void MustRepairedTipDlg_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtTipCount.Text = this.RepairedCount.ToString();
        }

        private void GotoRepaired_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
