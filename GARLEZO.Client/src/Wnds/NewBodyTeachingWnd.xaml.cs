/*
 * A WPF window that hosts a CefSharp browser control and loads a web page into it once the window
 * has loaded. The static ShowMe entry point opens the window only when the app's IsRealPwdModel
 * flag is set, and only after WebViewStatus reaches 0. A click handler closes the window.
 */
using CefSharp.Wpf;
using GARLEZO.Basic.Services.App;
using GARLEZO.Client.Services.Extends;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class NewBodyTeachingWnd : Window
    {
        public NewBodyTeachingWnd()
        {
            InitializeComponent();
            // The page is loaded in the Loaded handler, not in the constructor.
            this.Loaded += NewBodyTeachingWnd_Loaded;
        }
        /// <summary>
        /// This is fire-and-forget. It returns at once unless IsRealPwdModel is true. Otherwise it
        /// polls every 100 ms until WebViewStatus is 0, then shows the window.
        /// </summary>
        public static async void ShowMe()
        {
            // This works as a single check: its body returns on the first pass, so the loop never
            // repeats.
            while (Application.Current.GetApp().IsRealPwdModel == false)
            {
                return;
            }
            while (Application.Current.GetApp().WebViewStatus != 0)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }
            // The window is built only after the wait ends, so its Loaded handler runs after
            // WebViewStatus is 0.
            new NewBodyTeachingWnd().Show();
        }
        private void NewBodyTeachingWnd_Loaded(object sender, RoutedEventArgs e)
        {
            var clientType = Application.Current.GetApp().GetClientType();
            // The client type chooses which branch loads the page into the cef control.
            if (clientType == GARLEZO.Basic.Models.ClientType.Video)
            {
                this.cef.Load("http://cloudfarm.example/");
            }
            else
            {
                this.cef.Load("http://cloudfarm.example/");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
