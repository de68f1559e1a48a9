/*
 * Side window that lists items which must be repaired, placed next to the main window. The
 * constructor docks it to the main window's left edge, or to its right edge when the left would go
 * off screen. On Loaded it resets the main window, sorts ListVM and binds it. On close it sets the
 * main window's status and sends a refill message through the render pipe.
 */
using GARLEZO.RenderConfig.Commons;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// MustRepairedTipDockLeftWnd.xaml 的交互逻辑
    /// </summary>
    public partial class MustRepairedTipDockLeftWnd : Window
    {
        /// <summary>
        /// Fill this before the window loads, because the Loaded handler sorts the list in place.
        /// </summary>
        public List<MustRepairedItemVM> ListVM { get; set; } = new List<MustRepairedItemVM>();
        public MustRepairedTipDockLeftWnd()
        {
            InitializeComponent();
            this.Loaded += MustRepairedTipDockLeftWnd_Loaded;
            this.Closed += MustRepairedTipDockLeftWnd_Closed;
            MainWindow mainWindow = (Application.Current.MainWindow as MainWindow);

            double left = mainWindow.Left - this.Width;
            // For example, a main window Left of 100 and a Width of 300 for this window give -200,
            // so the window goes to the main window's Left plus its Width instead.
            if (left < 0)
            {
                left = mainWindow.Left + mainWindow.Width;
            }

            this.Left = left;
            this.Top = mainWindow.Top;
        }

        private void MustRepairedTipDockLeftWnd_Loaded(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).ResetToDefault();
            // Sorts by the first character descending, then by the numeric rest ascending, since
            // the two negations cancel; E10, W1, E2 becomes W1, E2, E10. An empty Code or a
            // non-numeric suffix throws.
            ListVM.Sort((l, r) =>
            {
                int t = l.Code[0].CompareTo(r.Code[0]);
                if (t == 0)
                {
                    t = -(int.Parse(l.Code.Substring(1)).CompareTo(int.Parse(r.Code.Substring(1))));
                }
                return -t;
            });

            this.lstShow.ItemsSource = ListVM;


        }

        private void MustRepairedTipDockLeftWnd_Closed(object sender, EventArgs e)
        {
            MainWindow mainWindow = (Application.Current.MainWindow as MainWindow);
      
            if(mainWindow != null)
            {
                mainWindow.ChangeStatusShow("刷新信息", true);
                RenderPipe.Current.SendTextMsg("refillinfo message", "");
            }
           
        }

    }

    public class MustRepairedItemVM
    {
        public string Code { get; set; }
        public string ErrorMsg { get; set; }
    }
}
