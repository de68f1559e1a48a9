/*
 * A waiting dialog that polls every 500 ms until the app's WebView status reaches Run. It then
 * stops polling on the UI thread and sets DialogResult to true, which closes the window. This
 * requires the window to have been shown with ShowDialog.
 */
using System.Windows;
using GARLEZO.Basic.Services.App;
using GARLEZO.Renders.Services.Extends;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class InitCefWaitWnd : Window
    {
        System.Timers.Timer timer = new System.Timers.Timer();
        public InitCefWaitWnd()
        {
            InitializeComponent();
            timer.Interval = 500;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so all window access is
        /// marshalled through the Dispatcher.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //如果已经初始化了,则关闭等待窗口并返回对话结果.
            if (System.Windows.Application.Current.GetApp().WebViewStatus == CefStatus.Run)
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Several Elapsed callbacks can be queued before Stop runs; the null check
                    // lets only the first one set DialogResult.
                    if (this.timer == null)
                        return;
                    this.timer.Stop();
                    this.timer = null;
                    this.DialogResult = true;
                });
            }
        }
    }
}
