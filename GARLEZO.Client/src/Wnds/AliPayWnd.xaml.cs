/*
 * A modal window that opens an Alipay payment page in an embedded Chromium browser and closes with
 * DialogResult true once payment returns. PayType, Money, CouponId and ChargeGift must be set
 * before the window is shown. On load it copies the client's session cookie into CEF and builds
 * the payment URL. FrameLoadEnd then steps through two states: it reveals the browser on an Alipay
 * page, then finishes on a return page.
 */
using CefSharp;
using CefSharp.Wpf;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class AliPayWnd : Window
    {
        public AliPayWnd()
        {
            InitializeComponent();
            this.Loaded += AliPayWnd_Loaded;
        }
        /// <summary>
        /// Picks the sandbox or the production host from the app's IsSandBox flag. The host is used
        /// both as the cookie domain and in the payment URLs.
        /// </summary>
        string AppHost = Application.Current.GetApp().IsSandBox ? "sandbox2.cloudfarm.example" : "cloudfarm.example";
        public AliPayType PayType { get; set; }
        public decimal? Money { get; set; }

        public long? ChargeGift { get; set; }

        public long? CouponId { get; set; }

        private async void AliPayWnd_Loaded(object sender, RoutedEventArgs e)
        {
            var cookie = ApiBasic.Cookies;

            // Only the first name=value pair is used, and the string must contain '=' before ';'.
            // For example, "sid=abc; path=/" gives name sid and value abc.
            int pos = cookie.IndexOf("=");
            int pos2 = cookie.IndexOf(";");
            string co = cookie.Substring(0, pos);
            string co2 = cookie.Substring(pos + 1, pos2 - pos - 1);
            var coo = new Cookie { Domain = AppHost, Name = co, Value = co2, Expires = DateTime.MinValue };
            // Awaited before Load so that the payment request already carries the session cookie.
            await Cef.GetGlobalCookieManager().SetCookieAsync($"https://{AppHost}/", coo);

            string path;
            if (PayType == AliPayType.BuyRender96Time)
            {
                path = "https://" + AppHost + "/api/v1/pay/alipay/buyrender96time?apptype=1&amount=100";
               
            }
            else
            {
                // For example, Money 50 and CouponId 7 give trade?amount=50&coupon=7 followed by
                // apptype. A null Money leaves amount empty.
                path = "https://" + AppHost + "/api/v1/pay/alipay/trade?amount=" + Money;
                if (CouponId != null)
                {
                    path += "&coupon=" + CouponId;
                }
                if (ChargeGift != null)
                {
                    path += "&chargegift=" + ChargeGift;
                }
                path += "&apptype=" + Application.Current.GetApp().GetClientType();
            }
            webAlipay.Load(path);
        }
        private int loadState = 0;
        private bool isclosed = false;
        private void WebAlipay_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // In state 0 the browser stays hidden behind the loading indicator until a frame from
            // an .alipay address finishes loading.
            if (loadState == 0)
            {
                if (e.Url.Contains(".alipay"))
                {
                    loadState = 1;
                    // CefSharp raises FrameLoadEnd off the WPF UI thread, so UI changes go through
                    // the Dispatcher.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        loading.Hide();
                        this.webAlipay.Visibility = Visibility.Visible;
                    }));
                }
            }
            else if (loadState == 1)
            {
                if (e.Url.Contains(AppHost) || e.Url.Contains("pay-return.example") || e.Url.Contains("cashierReturn.htm"))
                {
                    // isclosed stops several return frames from setting DialogResult more than
                    // once.
                    if (!isclosed)
                    {
                        isclosed = true;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.DialogResult = true;
                        }));
                    }
                }
            }
        }
    }

}
