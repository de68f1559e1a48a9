/*
 * Shows ContentText once the dialog has loaded, so callers set it after construction; the button
 * closes the dialog with a true result.
 */
using System.Windows;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// RechargeSuccessDlg.xaml 的交互逻辑
    /// </summary>
    public partial class RechargeSuccessDlg : Window
    {
        public string ContentText { get; set; }
        public RechargeSuccessDlg()
        {
            InitializeComponent();
            this.Loaded += RechargeSuccessDlg_Loaded;
        }

        private void RechargeSuccessDlg_Loaded(object sender, RoutedEventArgs e)
        {
            txt.Text = ContentText;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
