using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using GARLEZO.Basic.Services;
using GARLEZO.Client.Services;
using GARLEZO.Client.ViewModels.Wins;
using GARLEZO.Client.ViewModels.Wins.Loaders;
using GARLEZO.Renders.Services.Extends;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// WebPageUC.xaml 的交互逻辑
    /// </summary>
    public partial class WebPageUC : UserControl
    {
        ChromiumWebBrowser cef;
        public WebPageUC()
        {
            InitializeComponent();
            this.Loaded += WebPageUC_Loaded;
            
        }

        private async void WebPageUC_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Cef.IsInitialized)
            {
                Application.Current.InitCef();
                await Task.Delay(300);
            }
            if (cef != null)
            {
                cef.LoadError -= cef_LoadError;
                cef.FrameLoadEnd -= cef_FrameLoadEnd;
                cef.ConsoleMessage -= cef_ConsoleMessage;
                border.Child = null;
                cef.Dispose();
            }
            cef = new ChromiumWebBrowser();
            cef.LoadError += cef_LoadError;
            cef.FrameLoadEnd += cef_FrameLoadEnd;
            cef.ConsoleMessage += cef_ConsoleMessage;
            cef.LifeSpanHandler = new CefLifeSpanHandler() { GotoAlipay = OnAlipayInvoke };
            border.Child = cef;
            btnBack.Visibility = Visibility.Collapsed;
            RefreshWebView();
        }

        private void OnAlipayInvoke()
        {
            Dispatcher.Invoke(() =>
            {
                btnBack.Visibility = Visibility.Visible;
            });
        }

        const string url = "https://sandbox2.portal.example/home/index.html#/vip/new-vip";

        private async void cef_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            this.LogRaw($"cef_FrameLoadEnd：{e.Url}");
            await Task.Delay(700);
            cef.GetMainFrame().ExecuteJavaScriptAsync(@"
            var header = document.getElementsByClassName('header box flex-juBetween');
            header[0].style.display = 'none';
            var menu = document.getElementsByClassName('menu');
            menu[0].style.display = 'none';
            //var content = document.getElementsByClassName('route-content');
            //var bk = '#1b1b1b !important';
            //content[0].style.background = bk;
            //document.body.style.background = bk;
");
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            cef.Load(url);
            btnBack.Visibility = Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RefreshWebView();
        }

        private void RefreshWebView()
        {
            this.Log("加载中");
            this.Log("准备登录");
            GARLEZO.Renders.Services.WebSiteOpen.WebSiteWithLoginStatus.WebSiteWithLoginStatusCallback(url, (url1, url2) =>
            {
                this.Log("登录成功");
                Dispatcher.Invoke(() =>
                {
#if DEBUG
                    this.LogRaw("加载地址"+url1);
#endif
                    cef.Load(url1);
                    this.Log("逻辑上已加载");
                });
            });
            btnBack.Visibility = Visibility.Collapsed;
        }

        private void cef_LoadError(object sender, LoadErrorEventArgs e)
        {
            this.LogRaw("error" + e.ErrorText);
        }

        private void cef_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            
                this.LogRaw("cef console:" + e.Message);
            
        }
    }

    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        public CefLifeSpanHandler()
        {

        }

        public Action GotoAlipay { get; internal set; }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            if (browser.IsDisposed || browser.IsPopup)
            {
                return false;
            }

            return true;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            ((ChromiumWebBrowser)browserControl).Load(targetUrl);
            GotoAlipay();
            newBrowser = null;
            return true;
        }
    }
}
