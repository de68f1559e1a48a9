/*
 * Shows a modal progress window while the CEF runtime downloads, closing with DialogResult true
 * once the app reports CefStatus Install. GotoMainWindow uses this window as a gate: when CEF is
 * missing it shows the loader modally and cancels login on a false result; otherwise it opens the
 * main window, closes the login window and reports login completion.
 */
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.XEnum;
using GARLEZO.CEF.Shared;
using GARLEZO.Client.Services;
using GARLEZO.Client.ViewHelps;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// CefLoaderWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CefLoaderWnd : Window
    {
        /// <summary>
        /// Set by the Closed handler so the polling loop stops instead of setting DialogResult on a
        /// closed window.
        /// </summary>
        bool closed = false;
        public CefLoaderWnd()
        {
            InitializeComponent();

            this.Closed += CefLoaderWnd_Closed;
            this.Loaded += CefLoaderWnd_Loaded;

        }

        private void CefLoaderWnd_Closed(object sender, EventArgs e)
        {
            closed = true;
        }

        private async void CefLoaderWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The event is static; removing before adding keeps one subscription if Loaded fires
            // again.
            GARLEZO.CEF.Shared.CEF.DownloadProcessChanged -= CEF_DownloadProcessChanged;
            GARLEZO.CEF.Shared.CEF.DownloadProcessChanged += CEF_DownloadProcessChanged;
            await Task.Delay(1000);
            while (Application.Current.GetIApp().CefStatus != CefCheckStatus.Install)
            {
                if (closed) return;
                await Task.Delay(100);
            }
            DialogResult = true;
        }

        private void CEF_DownloadProcessChanged(object sender, int e)
        {
            // Marshals to the UI thread; for example e = 40 with pp 300 wide gives a 120-wide bar.
            Dispatcher.Invoke(() =>
            {
                txtProcess.Text = e.ToString() + "%";
                bdProcess.Width = pp.ActualWidth * e / 100.0;
            });
        }

        public static void GotoMainWindow<TMainWnd,TLoginWnd>(TLoginWnd loginWnd)
            where TMainWnd : Window, new()
            where TLoginWnd : Window, ILoginWnd
        {
            if (Application.Current.GetIApp().CefStatus != GARLEZO.Basic.Services.XEnum.CefCheckStatus.Install)
            {
                CefLoaderWnd wnd = new CefLoaderWnd();
                // Closing the window leaves a null or false result, which GetValueOrDefault treats
                // as false.
                if (!wnd.ShowDialog().GetValueOrDefault())
                {
                    loginWnd.CancelLogin();
                    return;
                }
            }
            Application.Current.MainWindow = new TMainWnd();
            Application.Current.MainWindow.Show();
            loginWnd.Close();
            Application.Current.GetApp().LoginComplated(new Dictionary<string, string>());
        }

    }
}
