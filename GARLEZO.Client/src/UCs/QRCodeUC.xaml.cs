/*
 * Shows a QR code panel chosen from a remote list. The list is fetched when the control loads and
 * again every 60 minutes. The first entry whose app type and condition match the current user and
 * client supplies the text, type flags and tip lines. ResetQrCode turns these into the final
 * encoded string: it may add a host prefix, a random query parameter, or a jump code requested
 * from the server. RefreshQrCodeShow then draws the code as path geometry. The panel starts
 * collapsed, stays closed for the rest of the control's life once the user closes it, and can be
 * refreshed by clicking.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Timers;
using Net.Codecrete.QrCodeGenerator;
using System.Net;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// QRCodeUC.xaml 的交互逻辑
    /// </summary>
    public partial class QRCodeUC : UserControl
    {
        public string QrCodeConfigUrl { get; set; }
        /// <summary>
        /// Starts empty so the Contains checks in ResetQrCode do not fail before any entry has been
        /// applied.
        /// </summary>
        private string QrCodeType = "";
        private List<string> TipText;
        private string ContentText;
        /// <summary>
        /// Set when the user closes the panel. No shown code clears it, so later matches no longer
        /// show the panel.
        /// </summary>
        private bool userClosed;
        /// <summary>
        /// Stops repeated clicks from starting a new refresh until RefreshQrCodeShow has drawn the
        /// code.
        /// </summary>
        private bool isRefreshQrCoding;
        private string realContentText = "";
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread. This is why the later UI changes
        /// go through Dispatcher.Invoke.
        /// </summary>
        Timer refreshTimer = new Timer();
        /// <summary>
        /// Time of the last ResetQrCode. RefreshQrCodeShow uses it to decide whether to delay
        /// drawing.
        /// </summary>
        DateTime lastResetCode;
        /// <summary>
        /// Records whether the code is enlarged, so the 30-second follow-up in RefreshQrCodeShow
        /// can shrink it back.
        /// </summary>
        bool zoomed;

        public QRCodeUC()
        {
            InitializeComponent();
            this.Visibility = Visibility.Collapsed;
            this.Loaded += QRCodeUC_Loaded;
            this.Unloaded += QRCodeUC_Unloaded;
        }

        private void QRCodeUC_Unloaded(object sender, RoutedEventArgs e)
        {
            refreshTimer.Stop();
        }

        private void QRCodeUC_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshDDConfig();
            refreshTimer.Interval = TimeSpan.FromMinutes(60).TotalMilliseconds;
            refreshTimer.Elapsed += Timer_Elapsed;
            refreshTimer.Start();
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            RefreshDDConfig();
        }

        private void RefreshDDConfig()
        {
            var item = new GARLEZO.Renders.WebItems.Kx.GetDD2Item("/qrcodelist.json");
            item.Complated += GetDD2Item_Complated;
            item.Start();
        }

        /// <summary>
        /// Evaluates each entry's condition with "user" and "client" as variables. The first entry
        /// whose AppType is -1 (any client) or equals the current client type, and whose condition
        /// passes, is shown. If none match, the panel is hidden. Errors are logged, not thrown.
        /// </summary>
        private void GetDD2Item_Complated(object sender, ApiEventArgs<ApiResultBasic<List<DD2Model>>> e)
        {
            var app = IRenderAppEx.GetApp(System.Windows.Application.Current);

            var conditionService = new Conditions.Run.Json.NET.ConditionServiceJsonNet
            {
                VariableMap = new Dictionary<string, object> {
                { "user", app.UserModel},
                { "client", app.ClientModel}
                }
            };
            try
            {
                var clientType = app.GetClientType();
                foreach (var qr in e.ResultData.Data)
                {
                    if (qr.AppType==-1||qr.AppType == clientType)
                    {
                        conditionService.Condition = qr.ConditionModel;
                        if (conditionService.CalcCodition())
                        {
                           
                            ChangeQrCode(qr, true);
                            return;
                        }
                    }
                }
                ChangeQrCode(null, false);
            }
            catch (Exception ex)
            {
                this.LogFast(Logger.Error, $"DD2 Exception", new LoggerArgs(ex.ToString()));
            }
        }

        /// <summary>
        /// Showing only takes effect when the panel is hidden and the user has not closed it, so a
        /// panel already on screen keeps its current code. Hiding only acts when the panel is
        /// visible.
        /// </summary>
        private void ChangeQrCode(QrCodeModel qr, bool show)
        {
            if (show)
            {
                if (!IsVisible && !userClosed)
                {
                    ContentText = qr.QrCodeText;

                    QrCodeType = qr.Type;
                    TipText = qr.TipText;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ResetQrCode();
                    }));
                }
            }
            else
            {
                if (IsVisible)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Visibility = Visibility.Collapsed;
                    }));
                }
            }
        }

        /// <summary>
        /// Turns the user type into a keyword and picks the level by client type. The entry's lists
        /// are then matched by substring: for example, "1,2,3" contains "2". Missing registration
        /// bounds become 0 and long.MaxValue, so they never exclude anyone. Every comparison is
        /// strict.
        /// </summary>
        private bool CheckCanShow(GARLEZO.Renders.WebItems.Kx.DDModel dd)
        {
            var app = IRenderAppEx.GetApp(System.Windows.Application.Current);
            var userInfo = app.CurrentUser;
            var type = userInfo.Type == UserType.Normal ? "normal"
             : userInfo.Type == UserType.CompanyMain ? "company_main" :
             userInfo.Type == UserType.CompanySub ? "company_sub" :
             "others";
            var level = "";
            if (app.GetClientType() == GARLEZO.Basic.Models.ClientType.Video)
            {
                level = userInfo.videolevel2.ToString();
            }
            else
            {
                level = userInfo.picturelevel2.ToString();
            }
            var regBegin = (dd.RegBeginTime ?? 0);
            var regEnd = (dd.RegEndTime ?? long.MaxValue);
            if (DateTime.Now > dd.BeginTime.GetDateTime() &&
                DateTime.Now < dd.EndTime.GetDateTime() &&
                (string.IsNullOrEmpty(dd.UserTypes) || dd.UserTypes.Contains(type)) &&
                (string.IsNullOrEmpty(dd.UserLevels) || dd.UserLevels.Contains(level)) &&
                userInfo.RegisterTime > regBegin && userInfo.RegisterTime < regEnd)
            {
                return true;
            }
            return false;
        }

        private void GetDDItem_Complated(object sender, ApiEventArgs<ApiResultBasic<DDModel>> e)
        {
            try
            {
                var app = IRenderAppEx.GetApp(System.Windows.Application.Current);
                // IsRealPwdModel skips the time, type, level and registration checks.
                if (app.IsRealPwdModel || CheckCanShow(e.ResultData.Data))
                {
                    ChangeQrCode(e.ResultData.Data, true);
                }
                else
                {
                    ChangeQrCode(null, false);
                }
            }
            catch (Exception ex)
            {
                this.LogFast(Logger.Error, $"DD Exception", new LoggerArgs(ex.ToString()));
            }
        }

        private void CloseMyReminder_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            userClosed = true;
        }

        /// <summary>
        /// A click starts a new encode unless one is still running.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isRefreshQrCoding)
            {
                return;
            }
            isRefreshQrCoding = true;
            ResetQrCode();
        }

        private void qrboder_MouseEnter(object sender, MouseEventArgs e)
        {
            ZoomChange(1.5);
        }
        /// <summary>
        /// Animates both scale transforms to the same factor over 400 ms. Any value other than 1
        /// counts as zoomed.
        /// </summary>
        void ZoomChange(double zoom)
        {
            DoubleAnimation da = new DoubleAnimation();
            da.Duration = TimeSpan.FromMilliseconds(400);
            da.To = zoom;
            st2.BeginAnimation(ScaleTransform.ScaleXProperty, da);
            st2.BeginAnimation(ScaleTransform.ScaleYProperty, da);
            st.BeginAnimation(ScaleTransform.ScaleXProperty, da);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, da);
            zoomed = zoom != 1;
        }
        private void qrboder_MouseLeave(object sender, MouseEventArgs e)
        {
            ZoomChange(1);
        }

        /// <summary>
        /// Rebuilds the tip lines, shows the panel and spins the refresh icon two full turns over
        /// one second. Type flags are matched as substrings. "rurl" also contains "url", so a
        /// "rurl" entry with "randparam" gets both the host prefix and the parameter.
        /// </summary>
        public void ResetQrCode()
        {
            spTips.Children.Clear();
            if (TipText != null && TipText.Count > 0)
            {
                foreach (var tip in TipText)
                {
                    spTips.Children.Add(
                        new TextBlock { Text = tip, FontWeight = FontWeights.Bold });
                }
            }
            Visibility = Visibility.Visible;
            lastResetCode = DateTime.Now;

            var doubleAnimation = new DoubleAnimation();
            doubleAnimation.Duration = TimeSpan.FromMilliseconds(1000);
            doubleAnimation.From = 0;
            doubleAnimation.To = 360 * 2;
            refresh.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);

            if (QrCodeType.Contains("rurl"))
            {
                realContentText = ConstText.DefaultAliyunHost + ContentText;
            }
            else
            {
                realContentText = ContentText;
            }
            if (QrCodeType.Contains("url") && QrCodeType.Contains("randparam"))
            {
                // The value is the whole seconds since midnight; at 09:00:05 it is 32405. It is
                // joined with & when the text already has a query, otherwise with ?.
                var randParam = $"_randparam_={(int)DateTime.Now.TimeOfDay.TotalSeconds}";
                if (realContentText.Contains("?"))
                {
                    realContentText += $"&{randParam}";
                }
                else
                {
                    realContentText += $"?{randParam}";
                }
            }
            // For "login" entries, drawing waits for the server to return a jump code.
            // CreateJumpCodeItem_Complated builds the final text.
            if (QrCodeType.Contains("login"))
            {
                var item = new CreateJumpCodeItem { WebSiteUrl = this.realContentText };
                item.Complated += CreateJumpCodeItem_Complated;
                item.Start();
            }
            else
            {
                RefreshQrCodeShow();
            }
        }
        private void RefreshQrCodeShow()
        {

            // Runs on the UI thread. If the reset was under 800 ms ago, it waits one second first,
            // so the code appears after the spin has run.
            Dispatcher.Invoke(async () =>
            {
                if (DateTime.Now - lastResetCode < TimeSpan.FromMilliseconds(800))
                {
                    await System.Threading.Tasks.Task.Delay(1000);
                }

                // Uses low error correction. The returned path data becomes the geometry of the
                // qrcode element.
                var code = QrCode.EncodeText(this.realContentText, QrCode.Ecc.Low);
                qrcode.Data = new PathGeometry(PathFigureCollection.Parse(code.ToXamlPathData(10))); ;
                shaped.Visibility = Visibility.Collapsed;
                // Clearing this flag allows the next click to refresh again.
                isRefreshQrCoding = false;
                // Thirty seconds later the shaped element is shown again and any zoom is undone.
                // Any exception from this delayed step is swallowed.
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(30));
                try
                {
                    shaped.Visibility = Visibility.Visible;
                    if (zoomed)
                    {
                        ZoomChange(1);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Picks the host by IsSandBox and rewrites a bare-host link to its www form. It then
        /// builds a page link that carries the returned code, the URL-encoded target and the
        /// current username.
        /// </summary>
        private void CreateJumpCodeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<string>> e)
        {
            var key = "www.mediaportal.example";
            if (IRenderAppEx.GetApp(System.Windows.Application.Current).IsSandBox)
            {
                key = "sandbox2.mediaportal.example";
            }

            var item = sender as CreateJumpCodeItem;
            var uri = new Uri(item.WebSiteUrl);

            if (uri.Host == "mediaportal.example")
            {
                item.WebSiteUrl = uri.Scheme + "://www.mediaportal.example" + uri.PathAndQuery;
            }
            this.realContentText = $"https://{key}/client-side.html?data={e.ResultData.Data}&path={WebUtility.UrlEncode(item.WebSiteUrl)}&username={IRenderAppEx.GetApp(System.Windows.Application.Current).CurrentUser.Username}";

            RefreshQrCodeShow();
        }
    }
}
