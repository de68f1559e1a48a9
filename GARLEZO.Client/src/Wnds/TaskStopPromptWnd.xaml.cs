/*
 * Confirmation dialog whose OK button stays disabled until at least one of the four checkboxes cb1
 * to cb4 is checked. Confirming closes it with DialogResult true.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Models;
using GARLEZO.Renders.Services.Extends;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// TaskStopPromptWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TaskStopPromptWnd : Window
    {
        public TaskStopPromptWnd()
        {
            InitializeComponent();
            okBtn.IsEnabled = false;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void cb_Click(object sender, RoutedEventArgs e)
        {
            // The checkboxes are looked up by name, cb1 to cb4, so a fifth box would not count
            // unless the upper bound changes.
            for (int i = 1; i <= 4; i++)
            {
                var cbName = "cb" + i;
                var cb = this.FindName(cbName) as CheckBox;
                if (cb.IsChecked == true)
                {
                    okBtn.IsEnabled = true;
                    return;
                }
            }
            okBtn.IsEnabled = false;
        }
    }
}
