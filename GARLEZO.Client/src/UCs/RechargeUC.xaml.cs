using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Views;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.PayInfos;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace GARLEZO.Client.Views.UCs
{
    public partial class RechargeUC : UserControl
    {
        /// <summary>
        /// Bounds of the window checked when the page loads for client type 1 before gifts are
        /// fetched; BuildDouble11Activity also falls back to them when a type-50 gift has a zero
        /// StartTime or EndTime.
        /// </summary>
        public static DateTime SEndTime { get; internal set; } = new DateTime(2025, 12, 01);
        public static DateTime SBeginTime { get; internal set; } = new DateTime(2025, 10, 13);
        /// <summary>
        /// Amount of the payment in progress in hundredths (money * 100, so 199.50 becomes 19950);
        /// it is added to RechargeComplatedGross only when the payment succeeds.
        /// </summary>
        private long lastRechargeGross;
        /// <summary>
        /// Created on every Loaded and stopped and set to null by StopActivityTimer, either on
        /// Unloaded or when a tick throws.
        /// </summary>
        private DispatcherTimer? activityTimer;

        // 保存选中的充值活动
        private long? selectedChargeGiftId;
        /// <summary>
        /// Id and Type together identify the picked gift activity across list rebuilds;
        /// RestoreSelectedActivity needs both to be set before it looks for a match.
        /// </summary>
        private int? selectedChargeGiftType;

        /// <summary>
        /// Sent as the search value of the "action" column in the pay-history query;
        /// RechargeUC_Loaded switches it to "6" for one user type.
        /// </summary>
        private string action = "1";
        /// <summary>
        /// Bound to lstCoupon in RechargeUC_Loaded; rebuilt by GetValidCouponListItem_Complated and
        /// re-evaluated for Enabled and IsSelected by RefreshCouponVMList.
        /// </summary>
        private ObservableCollection<RechargeCouponVM> CouponListVM = new ObservableCollection<RechargeCouponVM>();

        /// <summary>
        /// Running sum, in hundredths, of every payment this control saw succeed;
        /// RechargeUC_RechargeSuccess grows it by lastRechargeGross.
        /// </summary>
        public long RechargeComplatedGross { get; set; }
        public RechargeUC()
        {
            InitializeComponent();
            Loaded += RechargeUC_Loaded;
            // 组件卸载时进行的操作
            Unloaded += RechargeUC_Unloaded;
            // All activity panels start hidden; GetChargeGiftItem_Complated shows each one only if
            // its list has entries.
            gridvip.Visibility = gridcs.Visibility = gridnew.Visibility = gridczr.Visibility = griddouble11.Visibility = gridrework.Visibility = Visibility.Collapsed;
        }
        public void SetParam(string param)
        {
            // Only "recharge-list" has an effect: it switches from the recharge form to the
            // history list; every other value is ignored.
            switch (param)
            {
                case "recharge-list":
                    // BeginInvoke queues the switch so it runs after work already pending on the
                    // dispatcher, for example after the control has finished loading.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        torecharge.Visibility = Visibility.Collapsed;
                        rechargelist.Visibility = Visibility.Visible;
                    });

                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Raised only after a payment dialog returns true; handlers are rewired in
        /// RechargeUC_Loaded with -= before += so reloading the control does not attach them twice.
        /// </summary>
        private event EventHandler? RechargeSuccess;
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Skipped in the designer, where the app services used by the refresh calls are not
            // available.
            if (this.IsInDesignMode()) return;
            base.OnPropertyChanged(e);
            // Each time the control becomes visible the coupon list and the VIP-day panel are
            // reloaded, so returning to the page shows current data without waiting for the timer.
            if (e.Property == VisibilityProperty && (Visibility)e.NewValue == Visibility.Visible)
            {
                RefreshRenderCoupons();
                RefreshVipDayShow();
            }
        }

        /// <summary>
        /// Decides whether the VIP day panel and the day-only gift grid (gridczr) show: hidden for
        /// client type 0 and for users who are not vip or vip2 or whose picturelevel2 is at most 1;
        /// otherwise it shows the chosen day and, on that day, loads the gift list.
        /// </summary>
        private void RefreshVipDayShow()
        {
            // Client type 0 has no VIP day feature, so all three parts are hidden and nothing is
            // loaded.
            if ((int)Application.Current.GetApp().GetClientType() == 0)
            {
                gridczr.Visibility = spHasVip.Visibility = spNoHasVip.Visibility = Visibility.Collapsed;
                return;
            }
            UserType userType = Application.Current.GetApp().CurrentUser.Type;
            switch (userType)
            {
                case UserType.vip:
                case UserType.vip2:
                    if (Application.Current.GetApp().CurrentUser.picturelevel2 <= 1)
                    {
                        spHasVip.Visibility = spNoHasVip.Visibility = gridczr.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        spNoHasVip.Visibility = Visibility.Collapsed;
                        spHasVip.Visibility = Visibility.Visible;
                        // The day comes from the user property "recharge_day": "0" means the last
                        // day of the current month, any other value is parsed as a day number, and
                        // a missing key falls back to 16.
                        var lastRechargeDay = 0;
                        if (Application.Current.GetApp().CurrentUser.Properties.TryGetValue("recharge_day", out var d))
                        {
                            if (d == "0")
                            {
                                // Example: in a 30-day month firstDay is the 1st, adding one month
                                // and subtracting one day lands on the 30th, so lastRechargeDay is
                                // 30.
                                var firstDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                var lastDay = firstDay.AddMonths(1).AddDays(-1);
                                lastRechargeDay = lastDay.Day;
                            }
                            else
                            {
                                lastRechargeDay = int.Parse(d);
                            }
                        }
                        else
                        {
                            lastRechargeDay = 16;
                        }
                        rVipDay.Text = lastRechargeDay.ToString();
                        // On the VIP day the gift list is loaded at most once per calendar day
                        // from here, guarded by lastLoadGift; on other days the day-only grid is
                        // hidden immediately.
                        if (lastRechargeDay == DateTime.Now.Day)
                        {
                            if (lastLoadGift.Date == DateTime.Now.Date) return;
                            GetChargeGiftItem item = new GetChargeGiftItem();
                            item.Complated += GetChargeGiftItem_Complated;
                            item.Start();
                            lastLoadGift = DateTime.Now;
                        }
                        else
                        {
                            gridczr.Visibility = Visibility.Collapsed;
                        }
                    }
                    break;
                default:
                    gridczr.Visibility = spHasVip.Visibility = spNoHasVip.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Date of the last gift load started by RefreshVipDayShow or RechargeUC_Loaded; MinValue
        /// lets the first check always pass.
        /// </summary>
        private DateTime lastLoadGift = DateTime.MinValue;
        /// <summary>
        /// Runs every time the control enters the visual tree: starts the refresh timer, wires
        /// handlers, loads history, coupons, promotions and the advert, and decides which success
        /// handlers and gift loads apply.
        /// </summary>
        private async void RechargeUC_Loaded(object sender, RoutedEventArgs e)
        {
            // 初始化活动检查定时器
            activityTimer = new DispatcherTimer();
            activityTimer.Tick += Timer_Tick;
            activityTimer.Interval = TimeSpan.FromSeconds(5);
            activityTimer.Start();
            // Each handler is removed before being added so that repeated Loaded events leave
            // exactly one subscription per radio button.
            rbMoney0.Checked -= RbMoney_Checked;
            rbMoney0.Checked += RbMoney_Checked;
            rbMoney1.Checked -= RbMoney_Checked;
            rbMoney1.Checked += RbMoney_Checked;
            rbMoney2.Checked -= RbMoney_Checked;
            rbMoney2.Checked += RbMoney_Checked;
            rbMoney3.Checked -= RbMoney_Checked;
            rbMoney3.Checked += RbMoney_Checked;
            rbMoney4.Checked -= RbMoney_Checked;
            rbMoney4.Checked += RbMoney_Checked;
            rbMoney5.Checked -= RbMoney_Checked;
            rbMoney5.Checked += RbMoney_Checked;
            rbMoney6.Checked -= RbMoney_Checked;
            rbMoney6.Checked += RbMoney_Checked;
            // Checking the first preset raises RbMoney_Checked, which computes the bonus and
            // totals for that amount straight away.
            rbMoney0.IsChecked = true;
            ftsTimeBlock.InitRefresh(pageSelector.ResetFirstPage);
            // This user type gets action "6" instead of "1", so the history query filters on a
            // different action value.
            if (Application.Current.GetApp().CurrentUser.Type == UserType.优速渲染专享)
            {
                action = "6";
            }
            RefreshList();
            RefreshRenderCoupons();
            RefreshPromotion();
            // Binding happens after RefreshRenderCoupons is started; the collection is filled
            // later in the callback, and the ListBox follows it because it is an
            // ObservableCollection.
            lstCoupon.ItemsSource = this.CouponListVM;

            var adv = Application.Current.GetAdvertModel(ShowPosition.充值展示);
            if (adv != null)
            {
                await Application.Current.FillAdvertToPanel(gridAdvert, adv);
                // A close button is added only when the advert allows closing; it collapses the
                // whole advert grid rather than removing the advert.
                if (adv.CanClose == true)
                {
                    var closeBtn = new Button()
                    {
                        Content = LanguageS.GetConstText("MsgBox.Close"),
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Style = Application.Current.FindResource("BtnDefault") as Style,
                        Tag = adv.Id,
                    };
                    closeBtn.Click += (ss, ee) =>
                    {
                        gridAdvert.Visibility = Visibility.Collapsed;
                    };
                    gridAdvert.Children.Add(closeBtn);
                }
                gridAdvert.Height = adv.Height;
                gridAdvert.Width = adv.Width;
                gridAdvert.Visibility = Visibility.Visible;
            }
            rbRechargeAlipay.Checked -= RbRecharge_Changed;
            rbRechargeAlipay.Checked += RbRecharge_Changed;
            rbRechargeWxpay.Checked -= RbRecharge_Changed;
            rbRechargeWxpay.Checked += RbRecharge_Changed;
            // The gift-message handler is removed first and re-added below only when its
            // conditions hold, so it never stays subscribed from an earlier load once the window
            // has passed.
            RechargeSuccess -= RechargeUC_RechargeSuccess;
            RechargeSuccess -= RechargeUC_RechargeSuccess1;
            RechargeSuccess += RechargeUC_RechargeSuccess;
            // For client type 1 within the SBeginTime to SEndTime window, gifts are loaded now and
            // successful gift recharges get the reward message dialog.
            if ((int)Application.Current.GetApp().GetClientType() == 1)
            {
                // 检查时间限制
                if (SEndTime > DateTime.Now && SBeginTime < DateTime.Now)
                {
                    GetChargeGiftItem item = new GetChargeGiftItem();
                    item.Complated += GetChargeGiftItem_Complated;
                    item.Start();
                    lastLoadGift = DateTime.Now;
                    RechargeSuccess += RechargeUC_RechargeSuccess1;
                }
            }

            // Called last so the VIP panel reflects the current user after the other panels have
            // been set up.
            RefreshVipDayShow();
        }

        /// <summary>
        /// Opens the day-picker dialog; on confirmation the new day and a server-time stamp are
        /// written to the user's properties locally, then the panel is redrawn from them.
        /// </summary>
        private void VipDayOptional_Click(object sender, RoutedEventArgs e)
        {
            var f = new VipDayOptionalWnd();
            f.Owner = Window.GetWindow(this);
            if (f.ShowDialog() == true)
            {
                Application.Current.GetApp().CurrentUser.Properties["recharge_day"] = f.NewDay.ToString();
                Application.Current.GetApp().CurrentUser.Properties["recharge_day_last_modify_time"] = DateTime.Now.GetServerTime().ToString();
                RefreshVipDayShow();
            }
        }

        /// <summary>
        /// Builds and shows a reward message only for recharges started from an activity panel,
        /// since RechargeBtn_Click clears usedChargeGift before ordinary top-ups.
        /// </summary>
        private void RechargeUC_RechargeSuccess1(object? sender, EventArgs e)
        {
            if (usedChargeGift != null)
            {
                var msgContent = "";
                // A single reward is reported as a render coupon worth Amount / 100 yuan.
                if (usedChargeGift.Rewards.Count == 1)
                {
                    msgContent = $"赠送您的{usedChargeGift.Rewards[0].Amount / 100}元渲染券已同步到账，快去激活使用吧！";
                }
                else
                {
                    GiftModel? renderGift = null;
                    GiftModel? timeGift = null;
                    // With two rewards, the one whose Type is 4 is taken as the render coupon and
                    // the other as the second reward; if neither is Type 4, renderGift stays null
                    // and the final else branch reports hours.
                    if (usedChargeGift.Rewards[0].Type == 4)
                    {
                        renderGift = usedChargeGift.Rewards[0];
                        timeGift = usedChargeGift.Rewards[1];
                    }
                    else if (usedChargeGift.Rewards[1].Type == 4)
                    {
                        renderGift = usedChargeGift.Rewards[1];
                        timeGift = usedChargeGift.Rewards[0];
                    }

                    if (renderGift != null)
                    {
                        // Two Type 4 rewards are merged into one coupon amount, for example 5000
                        // and 3000 give 80.
                        if (timeGift!.Type == 4)
                        {
                            msgContent = $"赠送您的{(renderGift.Amount + timeGift.Amount) / 100}元渲染券已同步到账，快去激活使用吧！";
                        }
                        else if (timeGift.Type == 3)
                        {
                            // VipDays of 7, 30, 90, 180 and 365 become a word for week, month,
                            // quarter, half year and year; any other count is shown as the number
                            // of days.
                            var t = timeGift.VipDays;
                            string s = t + "天";
                            if (t == 180)
                            {
                                s = "半年";
                            }
                            else if (t == 365)
                            {
                                s = "年";
                            }
                            else if (t == 90)
                            {
                                s = "季";
                            }
                            else if (t == 30)
                            {
                                s = "月";
                            }
                            else if (t == 7)
                            {
                                s = "周";
                            }
                            msgContent = $"赠送您的{renderGift.Amount / 100}元渲染券与效果图{VipLevel2Name(timeGift.VipLevel)}{s}VIP券已同步到账，快去激活使用吧！";
                        }
                        else if (usedChargeGift.Type == 50 || usedChargeGift.Type == 51)
                        {
                            msgContent = $"赠送您的{renderGift.Amount / 100}元渲染券与{timeGift.Amount}小时96速渲包已同步到账，快去激活使用吧！";
                        }
                        else
                        {
                            msgContent = $"赠送您的{renderGift.Amount / 100}元渲染券与{timeGift.Amount}小时96速渲包已同步到账，快去激活使用吧！";
                        }
                    }
                    else
                    {
                        msgContent = $"赠送您的{usedChargeGift.Rewards[0].Amount}小时96速渲包已同步到账，快去激活使用吧！";
                    }
                }

                // Confirming the dialog navigates the main window to UserCenterUC with the
                // "packet-r" parameter.
                if (new RechargeSuccessDlg
                {
                    ContentText = msgContent,
                    Owner = Window.GetWindow(this)
                }.ShowDialog() == true)
                {
                    (Application.Current.MainWindow as GARLEZO.Renders.Services.App.IMainWnd).GotoUC(typeof(UserCenterUC), "packet-r");
                }
            }
        }

        /// <summary>
        /// Shared success path for every payment: adds the gross to the running total, forces the
        /// next coupon request to clear its DataCenter, drops the saved activity selection and
        /// reloads coupons, history and the main window.
        /// </summary>
        private void RechargeUC_RechargeSuccess(object? sender, EventArgs e)
        {
            RechargeComplatedGross += lastRechargeGross;
            alirefresh = true;
            // 清除选中的充值活动
            selectedChargeGiftId = null;
            selectedChargeGiftType = null;
            RefreshRenderCoupons();
            RefreshList();
            (Application.Current.MainWindow as GARLEZO.Renders.Services.App.IMainWnd).RefreshMainWnd();
        }
        /// <summary>
        /// Both arrays are indexed directly by VipLevel, so only levels 0 to 5 are valid; level 0
        /// has no icon code.
        /// </summary>
        private static string[] iis = new[] { null, "pt", "bp", "gb", "jj", "zz" };
        private static string[] iis2 = new[] { "会员", "普通用户", "嘉朋", "贵宾", "金爵", "至尊" };
        private static string VipLevel2IconName(int viplevel)
        {
            return iis[viplevel];
        }
        private static string VipLevel2Name(int viplevel)
        {
            return iis2[viplevel];
        }
        /// <summary>
        /// Rebuilds every gift activity list from one API result on the UI thread, saving the
        /// current selection first and restoring it afterwards because the new lists replace all
        /// item objects.
        /// </summary>
        private void GetChargeGiftItem_Complated(object? sender, ApiEventArgs<ApiResultBasic<List<ChargeGiftModel>>> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    var user = Application.Current.GetApp().CurrentUser;
                    if (user == null) return;
                    // Must run before any ItemsSource is replaced, or the IsSelected flags of the
                    // old items are lost.
                    SaveSelectedActivity();
                    var cityy = new List<ChongSongActivity>();
                    var cityy2 = new List<VipActivity>();
                    var c2 = new List<ChongSongActivity>();
                    var cs4 = new List<Double11Activity>();
                    var cs5 = new List<ReworkActivity>();
                    var czr = new List<ChongSongActivity>();

                    //尊享日尚未加载判断
                    int VipLastRecharge = 0;
                    if (user.Properties.TryGetValue("recharge_day", out var d))
                    {
                        if (d == "0")
                        {
                            var firstDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            var lastDay = firstDay.AddMonths(1).AddDays(-1);
                            VipLastRecharge = lastDay.Day;
                        }
                        else
                        {
                            VipLastRecharge = int.Parse(d);
                        }
                    }
                    else
                    {
                        VipLastRecharge = 16;
                    }


                    // Gifts flagged recharge_day_only are kept out of these panels and handled
                    // separately below.
                    foreach (var item in e.ResultData.Data.Where(m => !m.recharge_day_only))
                    {
                        // Buckets: Type 1 to lstGift, 2 to lstGift2, 3 to lstGift3, 50 and 51 to
                        // the Double11 list, 4 to the rework list; other types are routed by
                        // reward count, one or two, and any other count is dropped.
                        if (item.Type == 1)
                        {
                            cityy.Add(BuildChongSongActivity(item));
                        }
                        else if (item.Type == 2)
                        {
                            cityy2.Add(BuildVipActivity(item));
                        }
                        else if (item.Type == 3)
                        {
                            c2.Add(BuildChongSongActivity2(item));
                        }
                        else if (item.Type == 50 || item.Type == 51)
                        {
                            // Each type-50 or type-51 gift receives the list of all type-50 gifts
                            // in the result, which its eligibility check uses.
                            var i = BuildDouble11Activity(item, e.ResultData.Data.Where(m => m.Type == 50).ToList());
                            if (i != null) cs4.Add(i);
                        }
                        else if (item.Type == 4) // 新增特殊渲染券处理
                        {
                            var reworkItem = BuildReworkActivity(item);
                            if (reworkItem != null) cs5.Add(reworkItem);
                        }
                        else if (item.Rewards.Count == 1)
                        {
                            cityy.Add(BuildChongSongActivity(item));
                        }
                        else if (item.Rewards.Count == 2)
                        {
                            cityy2.Add(BuildVipActivity(item));
                        }
                    }
                    lstGift.ItemsSource = cityy;
                    lstGift2.ItemsSource = cityy2;
                    lstGift3.ItemsSource = c2;
                    lstGiftDouble11.ItemsSource = cs4;
                    lstGiftRework.ItemsSource = cs5;

                    // A panel is visible only while its list has entries, so an empty server
                    // result hides it on the next refresh.
                    gridcs.Visibility = cityy.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    gridvip.Visibility = cityy2.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    gridnew.Visibility = c2.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    griddouble11.Visibility = cs4.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    gridrework.Visibility = cs5.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                    foreach (var item in e.ResultData.Data.Where(m => m.recharge_day_only))
                    {
                        czr.Add(BuildChongSongActivity(item));
                    }
                    lstGift4.ItemsSource = czr;

                    // Day-only gifts appear only for users with picturelevel2 above 1 and only on
                    // their VIP day.
                    if (czr.Count > 0 && user.picturelevel2 > 1)
                    {
                        if (VipLastRecharge == DateTime.Now.Day)
                        {
                            gridczr.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            gridczr.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        gridczr.Visibility = Visibility.Collapsed;
                    }

                    // 恢复选中的充值活动
                    RestoreSelectedActivity();
                }
                catch (Exception ex)
                {
                }
            });
        }
        /// <summary>
        /// Formats a single-reward gift for lstGift and lstGift4, dividing hundredths by 100 for
        /// display and keeping the raw amount in RechargeAmountValue.
        /// </summary>
        private ChongSongActivity BuildChongSongActivity(ChargeGiftModel item)
        {
            return new ChongSongActivity()
            {
                RechargeAmount = $"充值{item.Amount / 100}元",
                RechargeAmountValue = item.Amount,
                RenderCouponAmount = (item.Rewards[0].Amount / 100).ToString() + "元",
                ChargeGiftModel = item,
            };
        }
        /// <summary>
        /// Variant for lstGift3 that stores bare numbers without the prefix and unit text.
        /// </summary>
        private ChongSongActivity BuildChongSongActivity2(ChargeGiftModel item)
        {
            return new ChongSongActivity()
            {
                RechargeAmount = (item.Amount / 100).ToString(),
                RenderCouponAmount = (item.Rewards[0].Amount / 100).ToString(),
                ChargeGiftModel = item,
            };

        }
        /// <summary>
        /// Splits a two-reward gift: the reward of Type 4 is the render coupon, otherwise the
        /// second reward is, and the remaining one supplies VIP level and days.
        /// </summary>
        private VipActivity BuildVipActivity(ChargeGiftModel item)
        {
            GiftModel? renderCoupon = null;
            GiftModel? vipCoupon = null;
            if (item.Rewards[0].Type == 4)
            {
                renderCoupon = item.Rewards[0];
                vipCoupon = item.Rewards[1];
            }
            else
            {
                renderCoupon = item.Rewards[1];
                vipCoupon = item.Rewards[0];
            }
            // Same period wording as in the reward message: 7, 30, 90, 180 and 365 days map to
            // words, other counts stay as days.
            var t = vipCoupon.VipDays;
            string s = t + "天";
            if (t == 180)
            {
                s = "半年";
            }
            else if (t == 365)
            {
                s = "年";
            }
            else if (t == 90)
            {
                s = "季";
            }
            else if (t == 30)
            {
                s = "月";
            }
            else if (t == 7)
            {
                s = "周";
            }
            return new VipActivity()
            {
                RechargeAmount = $"充值{item.Amount / 100}元",
                VipCouponIcon = "pack://application:,,,/GARLEZO.Client;component/Content/VIP/" + VipLevel2IconName(vipCoupon.VipLevel) + ".png",
                VipCouponName = VipLevel2Name(vipCoupon.VipLevel) + s + "VIP",
                RenderCouponAmount = (renderCoupon.Amount / 100).ToString() + "元",
                ChargeGiftModel = item,
            };
        }
        /// <summary>
        /// Returns null to hide a type-50 gift the user may not take; type 51 and others skip the
        /// check and are always built.
        /// </summary>
        private Double11Activity? BuildDouble11Activity(ChargeGiftModel item, List<ChargeGiftModel> allType50Items)
        {
            if (item.Type == 50)
            {
                var user = Application.Current.GetApp().CurrentUser;
                if (user == null) return null;
                var regTime = user.RegisterTime.GetDateTime();
                // A zero StartTime or EndTime falls back to SBeginTime or SEndTime, so the
                // register-time window is always bounded.
                var s = item.StartTime == 0 ? SBeginTime : item.StartTime.GetDateTime();
                var e = item.EndTime == 0 ? SEndTime : item.EndTime.GetDateTime();
                // Only users whose registration time lies inside the window and who pass
                // CheckUserTimesForType50 keep the type-50 gift.
                if (regTime >= s && regTime <= e)
                {
                    if (!CheckUserTimesForType50(allType50Items)) return null;
                }
                else
                {
                    return null;
                }
            }

            GiftModel? renderCoupon = null;
            GiftModel? p96Coupon = null;
            // The Type 4 reward is the render coupon; the other one gives the hours shown with an
            // "H" suffix.
            if (item.Rewards[0].Type == 4)
            {
                renderCoupon = item.Rewards[0];
                p96Coupon = item.Rewards[1];
            }
            else
            {
                renderCoupon = item.Rewards[1];
                p96Coupon = item.Rewards[0];
            }
            return new Double11Activity()
            {
                RechargeAmount = $"充值{item.Amount / 100}元",
                RenderCouponAmount = (renderCoupon.Amount / 100).ToString() + "元",
                Render96PackTime = $"{p96Coupon.Amount}H",
                ChargeGiftModel = item,
            };
        }
        /// <summary>
        /// Returns null for gifts without rewards so no empty row is added; a gift without a Type 4
        /// reward still appears with an empty coupon amount.
        /// </summary>
        private ReworkActivity? BuildReworkActivity(ChargeGiftModel item)
        {
            if (item.Rewards == null || item.Rewards.Count == 0)
            {
                return null;
            }

            var renderCoupon = item.Rewards.FirstOrDefault(m => m.Type == 4);
            var rewardItems = BuildReworkRewardItems(item.Rewards);

            return new ReworkActivity()
            {
                RechargeAmount = $"充值{item.Amount / 100}元",
                RenderCouponAmount = renderCoupon == null ? string.Empty : (renderCoupon.Amount / 100).ToString() + "元",
                RewardItems = rewardItems,
                ChargeGiftModel = item,
            };
        }
        /// <summary>
        /// Trims reward display names, drops blank ones and duplicates, and marks only the first as
        /// IsFirst; for names "A ", "A", "" and "B" it returns "A" (IsFirst) and "B".
        /// </summary>
        private List<ReworkRewardItem> BuildReworkRewardItems(IEnumerable<GiftModel> rewards)
        {
            var uniqueNames = rewards
                .Select(m => string.IsNullOrWhiteSpace(m.DisplayName) ? null : m.DisplayName.Trim())
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Distinct()
                .ToList();

            // When no usable name remains, one placeholder item is returned so the panel never
            // shows an empty reward row.
            if (uniqueNames.Count == 0)
            {
                return new List<ReworkRewardItem>()
                {
                    new ReworkRewardItem() { Text = "无奖励名称", IsFirst = true }
                };
            }

            var items = new List<ReworkRewardItem>();
            for (var i = 0; i < uniqueNames.Count; i++)
            {
                items.Add(new ReworkRewardItem()
                {
                    Text = uniqueNames[i]!,
                    IsFirst = i == 0
                });
            }
            return items;
        }

        /// <summary>
        /// True only when the type-50 list is non-empty, a user is logged in and lastpaytime is 0,
        /// meaning the user has never paid.
        /// </summary>
        private bool CheckUserTimesForType50(List<ChargeGiftModel> allType50Items)
        {
            // 检查用户资格
            if (allType50Items == null || allType50Items.Count == 0) return false;
            var user = Application.Current.GetApp().CurrentUser;
            if (user == null) return false;

            bool isFirstPay = user.lastpaytime == 0;

            return isFirstPay;
        }

        /// <summary>
        /// Every five seconds, while visible and logged in, repeats the coupon, promotion and gift
        /// loads; gift loads here ignore the once-per-day guard in RefreshVipDayShow.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible && Application.Current.GetApp().IsLoginned)
                {
                    RefreshRenderCoupons();
                    RefreshPromotion();

                    GetChargeGiftItem item = new GetChargeGiftItem();
                    item.Complated += GetChargeGiftItem_Complated;
                    item.Start();
                    RefreshVipDayShow();
                }
            }
            catch
            {
                // Any exception stops the timer, and it restarts only on the next Loaded.
                StopActivityTimer();
            }
        }
        /// <summary>
        /// Setting the field to null lets a later Loaded create a fresh timer.
        /// </summary>
        private void StopActivityTimer()
        {
            if (activityTimer != null)
            {
                activityTimer.Stop();
                activityTimer = null;
            }
        }
        /// <summary>
        /// Scans the activity lists in a fixed order and records the first selected item's Id and
        /// Type; if none is selected the previously saved values stay unchanged.
        /// </summary>
        private void SaveSelectedActivity()
        {
            try
            {
                if (lstGift?.ItemsSource != null)
                {
                    // The foreach casts assume each ItemsSource holds only its panel's activity
                    // type, as set by GetChargeGiftItem_Complated.
                    foreach (ChongSongActivity item in lstGift.ItemsSource)
                    {
                        if (item.IsSelected && item.ChargeGiftModel != null)
                        {
                            selectedChargeGiftId = item.ChargeGiftModel.Id;
                            selectedChargeGiftType = item.ChargeGiftModel.Type;
                            return;
                        }
                    }
                }

                if (lstGift2?.ItemsSource != null)
                {
                    foreach (VipActivity item in lstGift2.ItemsSource)
                    {
                        if (item.IsSelected && item.ChargeGiftModel != null)
                        {
                            selectedChargeGiftId = item.ChargeGiftModel.Id;
                            selectedChargeGiftType = item.ChargeGiftModel.Type;
                            return;
                        }
                    }
                }

                if (lstGift3?.ItemsSource != null)
                {
                    foreach (ChongSongActivity item in lstGift3.ItemsSource)
                    {
                        if (item.IsSelected && item.ChargeGiftModel != null)
                        {
                            selectedChargeGiftId = item.ChargeGiftModel.Id;
                            selectedChargeGiftType = item.ChargeGiftModel.Type;
                            return;
                        }
                    }
                }

                if (lstGiftDouble11?.ItemsSource != null)
                {
                    foreach (Double11Activity item in lstGiftDouble11.ItemsSource)
                    {
                        if (item.IsSelected && item.ChargeGiftModel != null)
                        {
                            selectedChargeGiftId = item.ChargeGiftModel.Id;
                            selectedChargeGiftType = item.ChargeGiftModel.Type;
                            return;
                        }
                    }
                }

                if (lstGiftRework?.ItemsSource != null)
                {
                    foreach (ReworkActivity item in lstGiftRework.ItemsSource)
                    {
                        if (item.IsSelected && item.ChargeGiftModel != null)
                        {
                            selectedChargeGiftId = item.ChargeGiftModel.Id;
                            selectedChargeGiftType = item.ChargeGiftModel.Type;
                            return;
                        }
                    }
                }

                if (lstGift4?.ItemsSource != null)
                {
                    foreach (ChongSongActivity item in lstGift4.ItemsSource)
                    {
                        if (item.IsSelected && item.ChargeGiftModel != null)
                        {
                            selectedChargeGiftId = item.ChargeGiftModel.Id;
                            selectedChargeGiftType = item.ChargeGiftModel.Type;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reselects the first item in any list whose gift Id and Type both match the saved values,
        /// searching in the same order as SaveSelectedActivity.
        /// </summary>
        private void RestoreSelectedActivity()
        {
            if (!selectedChargeGiftId.HasValue || !selectedChargeGiftType.HasValue)
                return;

            try
            {
                if (lstGift?.ItemsSource != null)
                {
                    foreach (ChongSongActivity item in lstGift.ItemsSource)
                    {
                        if (item.ChargeGiftModel?.Id == selectedChargeGiftId &&
                            item.ChargeGiftModel.Type == selectedChargeGiftType)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                if (lstGift2?.ItemsSource != null)
                {
                    foreach (VipActivity item in lstGift2.ItemsSource)
                    {
                        if (item.ChargeGiftModel?.Id == selectedChargeGiftId &&
                            item.ChargeGiftModel.Type == selectedChargeGiftType)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                if (lstGift3?.ItemsSource != null)
                {
                    foreach (ChongSongActivity item in lstGift3.ItemsSource)
                    {
                        if (item.ChargeGiftModel?.Id == selectedChargeGiftId &&
                            item.ChargeGiftModel.Type == selectedChargeGiftType)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                if (lstGiftDouble11?.ItemsSource != null)
                {
                    foreach (Double11Activity item in lstGiftDouble11.ItemsSource)
                    {
                        if (item.ChargeGiftModel?.Id == selectedChargeGiftId &&
                            item.ChargeGiftModel.Type == selectedChargeGiftType)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                if (lstGiftRework?.ItemsSource != null)
                {
                    foreach (ReworkActivity item in lstGiftRework.ItemsSource)
                    {
                        if (item.ChargeGiftModel?.Id == selectedChargeGiftId &&
                            item.ChargeGiftModel.Type == selectedChargeGiftType)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                if (lstGift4?.ItemsSource != null)
                {
                    foreach (ChongSongActivity item in lstGift4.ItemsSource)
                    {
                        if (item.ChargeGiftModel?.Id == selectedChargeGiftId &&
                            item.ChargeGiftModel.Type == selectedChargeGiftType)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                // 如果没有找到匹配的活动，清除保存的值
                selectedChargeGiftId = null;
                selectedChargeGiftType = null;
            }
            catch (Exception ex)
            {
                selectedChargeGiftId = null;
                selectedChargeGiftType = null;
            }
        }
        private void RechargeUC_Unloaded(object sender, RoutedEventArgs e)
        {
            // 停止定时器
            StopActivityTimer();
        }
        /// <summary>
        /// Switching between Alipay and WxPay can change which promotions match, since each
        /// promotion may be tied to one pay method.
        /// </summary>
        private void RbRecharge_Changed(object sender, RoutedEventArgs e)
        {
            RefreshCouponVMList();
        }
        /// <summary>
        /// Requests one page of payment history after the page size is known; for PageIndex 2 and
        /// PageSize 20 the request starts at record 40.
        /// </summary>
        private async void RefreshList()
        {
            await pageSelector.WaitPageSize().ConfigureAwait(true);
            GetPayListItem item = new GetPayListItem();
            item.Complated += GetPayListItem_Complated;
            item.SendData = new DatatablesSenderModel()
            {
                Length = (int)pageSelector.PageSize,
                Start = (int)(pageSelector.PageIndex * pageSelector.PageSize),
                Columns = new List<ColumnModel>()
                {
                    new ColumnModel()
                    {
                        // Ordering is on time; "action" and "apptype" filter by the current action
                        // value and the client type.
                        Data="time",
                        Orderable=true,
                        Search = new SearchModel("")
                    },
                    new ColumnModel()
                    {
                        Data="action",
                        Search = new SearchModel(action),
                        Searchable = true
                    },
                    new ColumnModel()
                    {
                        Data="apptype",
                        Search = new SearchModel( ((int)Application.Current.GetApp().GetClientType()).ToString()),
                    }
                },
                Order = OrderModel.BuildDefaultOrderList(),
                Search = new SearchModel("")
            };
            ftsTimeBlock.FillPageListItem(item, "time");
            item.AutoHistory();
            item.Start();
        }

        /// <summary>
        /// Maps each payment into a row on the UI thread, then updates the pager with the server's
        /// filtered record count.
        /// </summary>
        private void GetPayListItem_Complated(object? sender, ApiEventArgs<DataTablesResult<List<PayModel>>> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                var RechargeList = new List<RechargeListItemVM>();
                foreach (var item in e.ResultData.Data)
                {
                    string paytype = "";

                    // Listed methods use the localized text "Recharge.Mothed" plus the method
                    // number; any other method shows the unknown-method text.
                    switch (item.Method)
                    {
                        case 2:
                        case 3:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 15:

                        case 17:
                        case 18:
                        case 19:
                        case 20:
                        case 22:
                        case 23:
                        case 24:
                        case 26:
                        case 27:
                        case 28:
                            paytype = LanguageS.GetConstText("Recharge.Mothed" + item.Method);
                            break;


                        default:

                            paytype = LanguageS.GetConstText("Recharge.MothedUnknow");
                            break;
                    }

                    // Gross is in hundredths: 12345 becomes 123.45 and prints as "123.45".
                    var g = item.Gross / 100.0;
                    // Method 28 is always shown as negative, so a gross of 5000 becomes "-50.00"
                    // whatever its sign.
                    if (item.Method == 28)//消除余额
                    {
                        g = -Math.Abs(g);
                    }
                    RechargeList.Add(new RechargeListItemVM()
                    {
                        Id = item.Id,//id
                        PayTime = item.Time.GetDateTimeText(),//充值时间
                        PayType = paytype,//充值方式
                        Money = g.ToString("F2"),//充值金额
                        PayId = item.PayId,//充值凭证
                        Song = item.chargegiftname,
                        task96timecost = item.task96timecost,
                        Method = item.Method
                    });

                }
                pageSelector.Refresh((uint)e.ResultData.RecordsFiltered);
                lstRechargeList.ItemsSource = RechargeList;
            });
        }
        private void RbMoney_Checked(object sender, RoutedEventArgs e)
        {
            RefreshCouponVMList();
        }
        /// <summary>
        /// Set by a successful recharge and consumed by the next RefreshRenderCoupons, which then
        /// sends the request with DataCenter set to null.
        /// </summary>
        private bool alirefresh;
        /// <summary>
        /// Requests up to 100 of the user's coupons with type between 2 and 4, the current client
        /// type and a non-zero minimum charge value.
        /// </summary>
        private void RefreshRenderCoupons()
        {
            GetValidCouponListItem item = new GetValidCouponListItem();
            if (alirefresh)
            {
                alirefresh = false;
                item.DataCenter = null;
            }
            item.Complated += GetValidCouponListItem_Complated;
            item.SendData = new DatatablesSenderModel()
            {
                Length = 100,
                Columns = new List<ColumnModel>(),
                Order = new List<OrderModel>
                {
                    new OrderModel() { Column = 0, dir = OrderType.ASC }//asc 充值页面的渲染券显示根据支付额的排序方法变化
                }
            };
            item.SendData.Columns.Add(new ColumnModel()
            {
                Data = "type",
                Operator = new List<OperatorModel>()
                {
                    new OperatorModel()
                    {
                        Name="le",
                        Value="4"
                    },
                    new OperatorModel()
                    {
                        Name="ge",
                        Value="2"
                    }
                }
            });
            item.SendData.Columns.Add(ColumnModel.CreateColumn("apptype", false, false, ((int)Application.Current.GetApp().GetClientType()).ToString()));
            item.SendData.Columns.Add(new ColumnModel()
            {
                Data = "minchargevalue",
                Operator = new List<OperatorModel>()
                {
                    new OperatorModel()
                    {
                        Name = "ne",
                        Value = "0"
                    }
                }
            });
            item.Start();
        }

        /// <summary>
        /// The list is rebuilt only when the returned count differs from CouponListVM's count, so a
        /// same-size result leaves the current items and their selection untouched.
        /// </summary>
        private void GetValidCouponListItem_Complated(object? sender, ApiEventArgs<DataTablesResult<List<MyCouponResultModel>>> e)
        {
            if (e.ResultData.Data.Count != CouponListVM.Count)
            {
                // Sorts by amount from high to low, ties by minimum charge from low to high; with
                // amounts 50, 50, 20 and minimums 300, 100, 0 the order is 50/100, 50/300, 20/0.
                e.ResultData.Data.Sort((l, r) =>
              {
                  int c = r.Amount.CompareTo(l.Amount);
                  if (c == 0)
                  {
                      c = l.MinChargeValue.CompareTo(r.MinChargeValue);
                  }
                  return c;
              });
                this.Dispatcher.Invoke(() =>
                {
                    CouponListVM.Clear();
                    foreach (var item in e.ResultData.Data)
                    {
                        // Coupons with a past expiry are skipped; ExpiryDate 0 means no expiry.
                        if (item.ExpiryDate == 0 || item.ExpiryDate.GetDateTime() >= DateTime.Now)
                        {
                            var at = MoneyEx.GrossToFloatMoneyText(item.Amount);
                            CouponListVM.Add(new RechargeCouponVM()
                            {
                                CouponId = item.Id,
                                Type = item.Type,
                                MinRechargeValue = item.MinChargeValue,
                                MinRechargeValueShow = MoneyCalcer(item.MinChargeValue),
                                Amount = item.Amount,
                                CouponTitle = MoneyCalcer(item.Amount),
                                ExpDateTime = item.ExpiryDate == 0 ? null :
                                item.ExpiryDate.GetDateTime() < DateTime.Now + TimeSpan.FromDays(3) ? item.ExpiryDate.GetDateTime().ToString("yyyy-MM-dd") : null
                            });
                        }
                    }
                    // Totals are recomputed against the new list, which may auto-select the first
                    // enabled coupon.
                    RefreshCouponVMList();
                });
            }
        }

        /// <summary>
        /// When m is a multiple of 100, e.g. 1500, the last three characters of the formatted text
        /// are dropped; for 1550 the text is kept whole.
        /// </summary>
        private string MoneyCalcer(int m)
        {
            var at = MoneyEx.GrossToFloatMoneyText(m);
            if (m % 100 == 0)//2022-04-26去除元
            {
                at = at.Substring(0, at.Length - 3);
            }
            return at;
        }
        /// <summary>
        /// 付费或虚拟赠送
        /// </summary>
        private void RefreshPromotion()
        {
            // Starts a two-step chain: this result resets Promotionlist, then GetPromotionItem
            // appends more entries, sorts them and recomputes the totals.
            GetRegCodePromotionItem item = new GetRegCodePromotionItem();
            item.Complated += GetRegCodePromotionItem_Complated;
            item.Start();
        }
        /// <summary>
        /// 真实赠送
        /// </summary>
        List<PromotionModel> Promotionlist = new List<PromotionModel>();
        private void GetRegCodePromotionItem_Complated(object? sender, ApiEventArgs<ApiResultBasic<List<PromotionModel>>> e)
        {
            // Keeps promotions with non-zero Status whose ValidDate has passed by server time and
            // whose ExpiryDate is 0 or not yet reached.
            var cz = e.ResultData.Data ?? new List<PromotionModel>();
            // A new list is assigned rather than cleared, so the next request in the chain appends
            // to a fresh list.
            Promotionlist = new List<PromotionModel>();
            foreach (var item in cz)//充值
            {
                if (item.Status != 0 && item.ValidDate <= DateTimeEx.GetServerTime(DateTime.Now))
                {
                    if (item.ExpiryDate == 0 || DateTimeEx.GetServerTime(DateTime.Now) <= item.ExpiryDate)
                    {
                        Promotionlist.Add(item);
                    }
                }
            }
            // Started only after the first list is built, so the second step always appends to it.
            GetPromotionItem item2 = new GetPromotionItem();
            item2.Complated += GetPromotionItem_Complated;
            item2.Start();
        }

        private void GetPromotionItem_Complated(object? sender, ApiEventArgs<ApiResultBasic<List<PromotionModel>>> e)
        {
            var cz = e.ResultData.Data ?? new List<PromotionModel>();
            foreach (var item in cz)//虚拟赠送
            {
                // Same validity rules as the first step, but type-1 promotions from this source
                // are excluded.
                if (item.Type != 1 && item.Status != 0 && item.ValidDate <= DateTimeEx.GetServerTime(DateTime.Now))
                {
                    if (item.ExpiryDate == 0 || DateTimeEx.GetServerTime(DateTime.Now) <= item.ExpiryDate)
                    {
                        Promotionlist.Add(item);
                    }
                }
            }
            // Sorted by MinChargeAmount from high to low.
            Promotionlist.Sort((l, r) =>
              {
                  //按最低充值限额由大至小
                  int c = (r.MinChargeAmount).CompareTo(l.MinChargeAmount);

                  return c;
              });
            this.Dispatcher.Invoke(() =>
            {
                // Called on the dispatcher with null arguments only to rerun RefreshCouponVMList
                // now that promotions are ready.
                RbMoney_Checked(null!, null!);
            });
        }

        /// <summary>
        /// Recomputes the bonus, coupon availability and the three summary texts from the current
        /// amount, pay method, Promotionlist and CouponListVM.
        /// </summary>
        private void RefreshCouponVMList()
        {
            var payMoney = GetPayMoney();
            // Promotions with PayMethod 0 match either method; otherwise they must equal 8 when
            // Alipay is checked or 9 when it is not.
            var method = rbRechargeAlipay.IsChecked == true ? 8 : 9;

            decimal plusMoney = 0M;
            long plusCoupon = 0;
            //从优惠列表中选择满足条件的最高折扣优惠
            //选优惠时，需要匹配到符合充值方法的最高充值折扣
            // 6.23 修改用户额外赠送充值额选取方式为满足条件的最高充值折扣（原为用模块自带选取方式，此方式选出的折扣不是最优，如5折左右有两个赠送额优惠时，选择金额更高的那个）
            foreach (var item in Promotionlist)
            {
                //优惠充值额要求起始额度小于等于所选额度 且 （优惠无类型限制 或 类型符合）
                if (payMoney * 100 >= item.MinChargeAmount && (item.PayMethod == 0 || item.PayMethod == method))
                {
                    // The promotion applies when no user is logged in, when its RegisterTime is 0,
                    // or while the user's registration time plus that offset is still in the
                    // future.
                    var user = Application.Current.GetApp().CurrentUser;
                    if (user == null || item.RegisterTime == 0 || (user.RegisterTime + item.RegisterTime).GetDateTime() > DateTime.Now)
                    {
                        // A fixed GiftAmount in hundredths takes priority; otherwise GiftRate is a
                        // percentage of the amount. Paying 200 with a 10 rate gives 20, which
                        // beats a fixed 1500 (15.00); the larger bonus wins and a tie keeps the
                        // earlier one.
                        if (item.GiftAmount != 0)
                        {
                            var gift_amount = item.GiftAmount / (decimal)100.0;
                            //原条件为大于，既当赠送额相同时，判断为‘不大于’，要求余额赠送的金额大于赠送c渲染券的金额
                            if (plusMoney < gift_amount)
                            {
                                plusMoney = gift_amount;
                                plusCoupon = item.Type;
                            }
                        }
                        else
                        {
                            //原条件为大于，既当渲染券相同时，判断为‘不大于’，要求余额赠送的金额大于赠送的渲染券金额
                            var gift_amount = (decimal)item.GiftRate * payMoney / 100;
                            if (plusMoney < gift_amount)
                            {
                                plusMoney = gift_amount;
                                plusCoupon = item.Type;
                            }
                        }
                    }
                }
            }
            // s2 holds the coupon bonus suffix and p2 the discount suffix; left null they print as
            // empty in the interpolated texts.
            string s2 = null!;
            string p2 = null!;
            // With no coupons the coupon row collapses to zero height and its title hides.
            if (CouponListVM.Count == 0)
            {
                couponRowDef.Height = new GridLength(0);
                coupntitle.Visibility = Visibility.Collapsed;
            }
            else
            {
                couponRowDef.Height = GridLength.Auto;
                coupntitle.Visibility = Visibility.Visible;
                foreach (var item in CouponListVM)
                {
                    // A coupon is usable only when the amount reaches its MinRechargeValue in
                    // hundredths; 300 needs at least 3; unusable coupons are deselected.
                    item.Enabled = (double)payMoney >= item.MinRechargeValue / 100.0;
                    if (item.Enabled == false)
                    {
                        item.IsSelected = false;
                    }
                    if (item.IsSelected)
                    {
                        CalcVMPlus(item, ref s2, ref p2);
                    }
                }

                // If no enabled coupon is selected, the first enabled one (highest amount after
                // sorting) is selected and scrolled into view.
                if (s2 == null && p2 == null)
                {
                    var first = CouponListVM.Where(m => m.Enabled).FirstOrDefault();
                    if (first != null)
                    {
                        CalcVMPlus(first, ref s2, ref p2);
                        first.IsSelected = true;
                        lstCoupon.ScrollIntoView(lstCoupon.Items[CouponListVM.IndexOf(first)]);
                    }
                }

            }
            var lang = LanguageS.GetConstText("Recharge.MoneyUnit");
            // The registration-code label is added to the bonus text only when the winning
            // promotion's Type is 1.
            txtSong.Content = $"{plusMoney}{(plusCoupon == 1 ? LanguageS.GetConstText("Recharge.RegCode") : "")}{lang}{s2}";
            txtRecharge.Content = payMoney + lang + p2;
            // The total is amount plus bonus plus any coupon bonus suffix; the pay button is
            // enabled only for a positive amount.
            txtComplate.Content = payMoney + plusMoney + lang + s2;
            btnRechange.IsEnabled = payMoney > 0;
        }

        /// <summary>
        /// Type 3 and Type 4 coupons add a bonus suffix to s2 with different labels; any other
        /// type, which here is type 2, becomes a discount in p2, e.g. " - 50元".
        /// </summary>
        private void CalcVMPlus(RechargeCouponVM item, ref string s2, ref string p2)
        {
            string plusHandlerStr = "";
            if (item.Type == 3)//充值优惠券
            {
                plusHandlerStr = "[送]";
            }
            else if (item.Type == 4)//优惠券
            {
                plusHandlerStr = "渲染券";
            }
            else
            {
                p2 = " - " + item.CouponTitle + "元";
                return;
            }
            s2 = " + " + item.CouponTitle + "元" + plusHandlerStr;
        }

        #region 充值方法
        /// <summary>
        /// Presets map to 10, 100, 200, 500, 1000, 2000 and 5000; with none checked the free-text
        /// box is parsed, and text that does not parse gives 0.
        /// </summary>
        private decimal GetPayMoney()
        {
            foreach (var item in new Dictionary<RadioButton, decimal>()
            {
                {rbMoney0,10 },
                {rbMoney1,100 },
                {rbMoney2,200 },
                {rbMoney3,500 },
                {rbMoney4,1000 },
                {rbMoney5,2000 },
                {rbMoney6,5000 },
            })
            {
                if (item.Key.IsChecked == true)
                {
                    return item.Value;
                }
            }
            try
            {
                return decimal.Parse(txtDouble.Text);
            }
            catch (Exception)
            {
                return decimal.Zero;
            }
        }
        #endregion



        #region 界面交互

        private void GotoRechargeList_Click(object sender, RoutedEventArgs e)
        {
            torecharge.Visibility = Visibility.Collapsed;
            rechargelist.Visibility = Visibility.Visible;
        }

        private void GotoRecharge_Click(object sender, RoutedEventArgs e)
        {
            torecharge.Visibility = Visibility.Visible;
            rechargelist.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Validates the amount, takes the first selected coupon if any, and starts an ordinary
        /// payment with no gift, clearing usedChargeGift so no reward message follows.
        /// </summary>
        private void RechargeBtn_Click(object sender, RoutedEventArgs e)
        {
            var payMoney = GetPayMoney();
            //用户余额面板充值金额为空时，点击充值按钮给出提示
            if (payMoney == decimal.Zero)
            {
                MsgBoxEx.ShowMsg(this, "请输入金额或选择金额");
                return;
            }
            long? coupon = null;
            foreach (var item in CouponListVM)
            {
                if (item.IsSelected)
                {
                    coupon = item.CouponId;
                    break;
                }
            }

            //特殊客户测试准入，要比充值大于5有更低的金额
            if (payMoney < 5)
            {
                var appb = Application.Current.GetApp();
                if (appb.IsSandBox == false && appb.IsRealPwdModel == false)
                {
                    MsgBoxEx.ShowMsg(this, "充值不可小于5元");
                    return;
                }
            }
            else if (payMoney>10000000)
            {
                MsgBoxEx.ShowMsg(this, "充值额不可大于一千万，如有需要请联系客服");
                return;
            }
            usedChargeGift = null;
            GotoRecharge(payMoney, coupon, null, rbRechargeAlipay);
        }

        private ChargeGiftModel? usedChargeGift = null;
        /// <summary>
        /// Records the gross in hundredths and picks the payment path from the given radio button,
        /// so each activity panel can use its own Alipay choice.
        /// </summary>
        private void GotoRecharge(decimal money, long? couponid, long? chargegift, RadioButton alipay)
        {
            lastRechargeGross = (long)(money * 100.0M);
            if (alipay.IsChecked == true)
            {
                AliPayCall(money, couponid, chargegift, alipay);
            }
            else
            {
                WxPayCall(money, couponid, chargegift);
            }
        }
        /// <summary>
        /// When WebViewStatus is not 0 the user must wait through InitCefWaitWnd, and closing it
        /// without success cancels the payment before any pay window opens.
        /// </summary>
        private void AliPayCall(decimal money, long? couponid, long? chargegift, RadioButton alipay)
        {
            if (Application.Current.GetApp().WebViewStatus != 0)
            {
                if (new InitCefWaitWnd()
                {
                    Owner = Window.GetWindow(this)
                }.ShowDialog() != true)
                {
                    return;
                }
            }
            Application.Current.InitCef();
            // Only a true dialog result counts as success and raises RechargeSuccess.
            if (new AliPayWnd()
            {
                Money = money,
                CouponId = couponid,
                ChargeGift = chargegift,
                Owner = Window.GetWindow(this),
                
            }.ShowDialog() == true)
            {
                RechargeSuccess?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends amount, gift and coupon as strings; the result arrives in WxPay_Complated, which
        /// shows the QR window.
        /// </summary>
        private void WxPayCall(decimal money, long? couponid, long? chargegift)
        {
            WxPayItem i = new WxPayItem();
            i.Money = money.ToString();
            if (chargegift != null)
            {
                i.ChargeGift = chargegift.ToString() ?? string.Empty;
            }
            if (couponid != null)
            {
                i.Coupon = couponid.ToString() ?? string.Empty;
            }

            i.Complated += WxPay_Complated;
            i.Start();

        }
        /// <summary>
        /// 网页支付操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WxPay_Complated(object? sender, ApiEventArgs<ApiResultBasic<WxPayModel>> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Runs on the UI thread because the window must be owned by this control's window;
                // a true result raises RechargeSuccess.
                if (new WxPayQrCodeWnd()
                {
                    WxPayModel = e.ResultData.Data,
                    Owner = Window.GetWindow(this)
                }.ShowDialog() == true)
                {
                    RechargeSuccess?.Invoke(this, EventArgs.Empty);
                }
            });
        }


        #region 活动选择事件处理
        private void GotoPricePageBtn_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // The button's Tag supplies the path appended to ConstText.DefaultAliyunHost.
            WebSiteStart.Start(ConstText.DefaultAliyunHost + (sender as Button).Tag, "", false, false);

        }
        #endregion
        /// <summary>
        /// Clearing every preset makes GetPayMoney fall through to the custom text box.
        /// </summary>
        private void txtDouble_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (var item in new RadioButton[] { rbMoney0, rbMoney1, rbMoney2, rbMoney3, rbMoney4, rbMoney5, rbMoney6 })
            {
                item.IsChecked = false;
            }
            RefreshCouponVMList();
        }
        private void txtDouble_TextChanged(object sender, TextChangedEventArgs e)
        {
            // IsLoaded guards against events raised while InitializeComponent is still building
            // the control, before the lists and handlers are ready.
            if (IsLoaded) RefreshCouponVMList();


        }
        private void pageSelector_PageSelectionChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void lstCoupon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded) RefreshCouponVMList();
        }

        /// <summary>
        /// 活动顶部默认点击会return，为符合预设，修改为此功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Animates the attached VerticalOffset of torecharge to 1400 over 600 ms with an
            // ease-out curve.
            var at = new DoubleAnimation()
            {
                To = 1400.0,
                Duration = TimeSpan.FromMilliseconds(600),
                EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut }
            };
            var story = new Storyboard();
            story.Children.Add(at);
            Storyboard.SetTarget(at, torecharge);
            Storyboard.SetTargetProperty(at, new PropertyPath(ScrollViewerBehavior.VerticalOffsetProperty));
            BeginStoryboard(story);
        }
        private void btnRechangeVipActivity_Click(object sender, RoutedEventArgs e)
        {
            ChargeGiftGotoRecharge(lstGift2, rbRechargeAlipayVipActivity);
        }

        private void btnRechangeCZRActivity_Click(object sender, RoutedEventArgs e)
        {
            ChargeGiftGotoRecharge(lstGift4, rbRechargeAlipayCZRActivity);
        }

        private void btnRechangeSongActivity_Click(object sender, RoutedEventArgs e)
        {
            ChargeGiftGotoRecharge(lstGift, rbRechargeAlipaySongActivity);
        }
        private void btnRechangeNewActivity_Click(object sender, RoutedEventArgs e)
        {
            ChargeGiftGotoRecharge(lstGift3, rbRechargeAlipayNewActivity);
        }
        private void btnRechangeDouble11Activity_Click(object sender, RoutedEventArgs e)
        {
            ChargeGiftGotoRecharge(lstGiftDouble11, rbRechargeAlipayDouble11Activity);
        }
        private void btnRechangeReworkActivity_Click(object sender, RoutedEventArgs e)
        {
            ChargeGiftGotoRecharge(lstGiftRework, rbRechargeAlipayReworkActivity);
        }
        /// <summary>
        /// Pays the first selected activity in the list at its gift Amount / 100 with no coupon; Id
        /// 0 is sent as no gift. usedChargeGift is set first so the success handler can describe
        /// the reward.
        /// </summary>
        private void ChargeGiftGotoRecharge(ItemsControl itemsControl, RadioButton rbalipay)
        {
            foreach (RechargeGiftActivityBasic cs5 in itemsControl.ItemsSource)
            {
                if (cs5.IsSelected)
                {
                    usedChargeGift = cs5.ChargeGiftModel;
                    GotoRecharge(
                        cs5.ChargeGiftModel.Amount / 100,
                        null,
                        cs5.ChargeGiftModel.Id == 0 ? null : cs5.ChargeGiftModel.Id,
                        rbalipay);
                    return;
                }
            }
            // Reached only when no item in the list is selected.
            MsgBoxEx.ShowMsg(this, "未选择");
        }
        #endregion
    }
}
