/*
 * A progress dialog shown while the WebView engine is still being prepared, plus the step that
 * switches from the login window to the main window. GotoMainWindow shows the dialog modally only
 * when WebViewStatus is not 0. The dialog shows download progress from a static event and polls
 * the status until it reaches 0, then closes with true.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Client.Services;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.WebView.Share;
using System;
using System.Collections.Generic;
using System.Windows;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class WebViewLoaderWnd : Window
    {
        public WebViewLoaderWnd()
        {
            InitializeComponent();
            this.Closed += CefLoaderWnd_Closed;
            this.Loaded += CefLoaderWnd_Loaded;
        }

        private bool closed = false;
        private void CefLoaderWnd_Closed(object sender, EventArgs e)
        {
            this.closed = true;
        }

        private async void CefLoaderWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps it from being attached twice to the
            // static event.
            GARLEZO.WebView.Share.WebView.DownloadProcessChanged -= CEF_DownloadProcessChanged;
            GARLEZO.WebView.Share.WebView.DownloadProcessChanged += CEF_DownloadProcessChanged;
            await System.Threading.Tasks.Task.Delay(1000);
            while (Application.Current.GetIApp().WebViewStatus != 0)
            {
                // If the user closed the window, stop without setting DialogResult, which cannot
                // be set on a closed window.
                if (closed)
                {
                    return;
                }
                await System.Threading.Tasks.Task.Delay(100);
            }
            this.DialogResult = true;
        }

        private void CEF_DownloadProcessChanged(object sender, int e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txtProcess.Text = e.ToString() + "%";
                // Fills the bar in proportion to the percentage: a 200-wide track at 45 percent
                // gives a width of 90.
                this.bdProcess.Width = pp.ActualWidth * e / 100f;
            }));
        }

        public static void GotoMainWindow<TMainWnd, TLoginWnd>(TLoginWnd loginWnd)
            where TMainWnd : Window, new()
            where TLoginWnd : Window, ILoginWnd
        {
            if (Application.Current.GetIApp().WebViewStatus != 0)
            {
                #region 加载cef内核

                WebViewLoaderWnd cefLoaderWnd = new WebViewLoaderWnd();
                // A false or null result, as when the dialog is closed early, cancels the login.
                if (!cefLoaderWnd.ShowDialog().GetValueOrDefault())
                {
                    loginWnd.CancelLogin();
                    return;
                }

                #endregion
            }

            // The main window is shown before the login window closes, so a window stays open
            // throughout.
            Application.Current.MainWindow = new TMainWnd();
   
            Application.Current.MainWindow.Show();
            loginWnd.Close();

            Application.Current.GetApp().LoginComplated(new Dictionary<string, string>());
        }
    }
}
