/*
 * A WPF dialog sells a render-time pack and takes payment through an Alipay dialog or a WeChat
 * QR-code flow, depending on which radio button is checked. When either payment dialog returns
 * true, the main window is refreshed and the same confirmation message is shown. The history
 * button switches the main window to its recharge view. After a short timer delay, it finds that
 * view's RechargeUC in the visual tree, passes it the same key and closes this dialog.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.PayInfos;
using System;
using System.Windows;
using System.Windows.Media;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// Render96PackWnd.xaml 的交互逻辑
    /// </summary>
    public partial class Render96PackWnd : Window
    {
        public Render96PackWnd()
        {
            InitializeComponent();
        }

        private void Recharge_Click(object sender, RoutedEventArgs e)
        {
            if (rbAlipay.IsChecked == true)
            {
                // A nonzero WebViewStatus means a wait dialog must return true before continuing;
                // false or null from it aborts the purchase, while InitCef runs on both remaining
                // paths.
                if (Application.Current.GetApp().WebViewStatus != 0)
                {
                    bool? ret = new InitCefWaitWnd()
                    {
                        Owner = Window.GetWindow(this)
                    }.ShowDialog();
                    if (ret != true) return;
                }
                Application.Current.InitCef();

                if (new AliPayWnd()
                {
                    PayType = AliPayType.BuyRender96Time,
                    Owner = this
                }.ShowDialog() == true)
                {
                    (Application.Current.MainWindow as IMainWnd)?.RefreshMainWnd();
                    MsgBoxEx.ShowMsg(this, "100H已加入速渲包");
                }
            }
            else if (rbWechat.IsChecked == true)
            {
                WxRecharge_Click(sender, e);
            }
        }
        /// <summary>
        /// This only starts the WeChat order request; the QR dialog is shown later from the
        /// Complated handler, not here.
        /// </summary>
        private void WxRecharge_Click(object sender, RoutedEventArgs e)
        {
            WxBuyRender96TimeItem wxBuyRender96Time = new WxBuyRender96TimeItem();
            wxBuyRender96Time.Complated += WxPay_Complated;
            wxBuyRender96Time.Start();
        }
        private void WxPay_Complated(object sender, ApiEventArgs<ApiResultBasic<WxPayModel>> e)
        {
            // Dispatcher.Invoke runs the dialog on this window's UI thread, as WPF windows
            // require, whichever thread raised Complated.
            this.Dispatcher.Invoke(() =>
            {
                if (new WxPayQrCodeWnd()
                {
                    WxPayModel = e.ResultData.Data,
                    Owner = Window.GetWindow(this)
                }.ShowDialog() == true)
                {
                    (Application.Current.MainWindow as IMainWnd)?.RefreshMainWnd();
                    MsgBoxEx.ShowMsg(this, "100H已加入速渲包");
                }
            });
        }

        private void RechargeHistory_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as IMainWnd)?.GotoUC(typeof(RechargeUC), "recharge-list");

            // The 100 ms delay gives GotoUC time to put RechargeUC into the main window's visual
            // tree before the search; the handler stops the timer first so it fires once.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += (s, args) =>
            {
                ((System.Windows.Threading.DispatcherTimer)s).Stop();

                if (Application.Current.MainWindow is Window mainWindow)
                {
                    RechargeUC rechargeUC = FindVisualChild<RechargeUC>(mainWindow);
                    if (rechargeUC != null)
                    {
                        rechargeUC.SetParam("recharge-list");
                    }
                }

                // The dialog closes after the search whether or not the control was found.
                this.Close();
            };
            timer.Start();

        }
        /// <summary>
        /// Depth-first search in which each child is tested before its own subtree, so the first
        /// pre-order match wins; null when nothing matches or the parent has no children.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    return (T)child;
                }
                T childInSubtree = FindVisualChild<T>(child);
                if (childInSubtree != null)
                {
                    return childInSubtree;
                }
            }
            return null;
        }
    }
}
