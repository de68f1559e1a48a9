/*
 * Code-behind for the main window's title bar. It shows the user's name, balance, points, coupon
 * counts, VIP icon, mail badge, service-upgrade notices and window buttons, and it turns
 * server-side user data into static transfer and task settings used elsewhere. The constructor
 * starts background requests whose handlers fill static values. Loaded wires notification events,
 * disables the handle lists and requests user info. When user info arrives,
 * GetUserInfoItem_Complated stores CurrentUser and calls RefreshUserInfo, which waits for that
 * user and for the block config, then applies block counts, data center and line tag and writes
 * many keys to the plugin ini.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GARLEZO.Basic;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Models.Users;
using GARLEZO.Client.Services.WebSockets;
using GARLEZO.Client.Services.WebSockets.NetworkChange;
using GARLEZO.Client.Services.WebSockets.Tasks;
using GARLEZO.Client.Views.Mails;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Mails;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Servers;
using GARLEZO.Renders.WebItems.Tasks;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Shared.Models.Commons;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// TitleBar.xaml 的交互逻辑
    /// </summary>
    public partial class TitleBar : UserControl
    {
        /// <summary>
        /// Optional begin and end timestamps read from RechargeTime.json;
        /// getEndRechangeTime_Complated converts each one with GetDateTime only when it has a
        /// value.
        /// </summary>
        private class RechargeTimeModel
        {
            public long? BeginTime { get; set; }
            public long? EndTime { get; set; }
        }

        /// <summary>
        /// Per-transfer block limits from transferblockconfig.json. The P fields apply when the
        /// client type is Picture and the V fields apply otherwise, as chosen in
        /// getTransferBlockCount_Complated.
        /// </summary>
        public class TransferBlockCountModel
        {
            public int UploadP { get; set; }
            public int UploadV { get; set; }

            public int DownloadP { get; set; }
            public int DownloadV { get; set; }
        }

        const string fsvipbegintime = "title_fs_vip_begin";

        const string fsvipendtime = "title_fs_vip_end";

        const string fsvipnotes = "title_fs_vip_notes";
        const string d11_2021 = "2021d11";

        internal static DateTime FsVipBegin { get; private set; }
        internal static DateTime FsVipEnd { get; private set; }
        /// <summary>
        /// Reset to false in every constructor; RefreshUserInfo reads it only to show or collapse
        /// the fsvip element.
        /// </summary>
        internal static bool FsVipEnabled { get; set; }

        bool firstLoadedUsers = false;//判断是否第一次加载用户信息，第二次不执行该操作

        /// <summary>
        /// Request for the VIP coupons the user can activate; its result becomes
        /// myCanUsedVipCouponList, which drives the animated VIP icon.
        /// </summary>
        GARLEZO.Renders.WebItems.Profiles.GetMyCanUsedVipCouponListItem getMyCanUsedVipCouponListItem;
        List<MyCouponResultModel> myCanUsedVipCouponList;//可以激活的VIP券

        private static CouponCountModel CouponCountPrivate = null;
        /// <summary>
        /// Static so that request handlers without an instance can set it. The setter stores the
        /// value first, then pushes the counts into the text elements of the TitleBar held in
        /// Current on that control's UI thread, so the UI always shows the last assigned value.
        /// </summary>
        public static CouponCountModel CouponCount
        {
            set
            {
                CouponCountPrivate = value;
                // With no TitleBar constructed yet, only the stored value changes and nothing is
                // drawn until a later assignment.
                if (Current != null)
                    Current.Dispatcher.Invoke(() =>
                    {
                        Current.txtMoneyCoupon.Text = CouponCount.OtherCouponValidCount.ToString();
                        Current.txtRenderCard.Text = CouponCount.RenderCouponValidCount.ToString();
                        // The "using render card" marker is shown only when at least one render
                        // coupon is active.
                        if (CouponCount.RenderCouponActiveCount > 0)
                            Current.txtUsingRenderCard.Visibility = Visibility.Visible;
                        else
                            Current.txtUsingRenderCard.Visibility = Visibility.Collapsed;
                    });
            }
            get
            {
                return CouponCountPrivate;
            }
        }

        public event EventHandler TaskDataCenterChanged;
        /// <summary>
        /// The most recently constructed instance, set first thing in the constructor; the static
        /// CouponCount setter reaches the UI only through it.
        /// </summary>
        static TitleBar Current = null;
        #region 属性、字段
        public string Title { get; set; }//标题


        /// <summary>
        /// Indexed directly by VIP level in every place a VIP icon is built, so only levels 1
        /// through 5 name an image file in iconFormat.
        /// </summary>
        static string[] pngs = { null, "pt", "bp", "gb", "jj", "zz" };
        const string iconFormat = "pack://application:,,,/GARLEZO.Client;component/Content/VIP/{0}.png";
        #endregion

        #region 构造函数
        /// <summary>
        /// Current is assigned before InitializeComponent so static updates arriving during
        /// construction already have an instance. The static event subscriptions and the four
        /// background requests started here do not depend on the control being loaded.
        /// </summary>
        public TitleBar()
        {
            Current = this;
            InitializeComponent();

            Loaded += TitleBar_Loaded;
            Unloaded += TitleBar_Unloaded;

            GetServerTimeItem.TimeEquaChanged += GetServerTimeItem_TimeEquaChanged;
            // The flag is reset here, so its value holds only from this construction until
            // something sets it again.
            FsVipEnabled = false;

            GetServerUpgradeItem.RepairShowTip += GetServerUpgradeItem_RepairShowTip;
            GetServerUpgradeItem.RepairStart += GetServerUpgradeItem_RepairStart;

            TransferItemBase.Static_FolderAuthErrored += TransferItemBase_Static_FolderAuthErrored;

            UserCenterUC.StopVipIconEvent += StopVipIconAnimation;

            // The coupon list is fetched once, here. Its completion sorts the coupons and triggers
            // a RefreshUserInfo that waits for a user to exist.
            getMyCanUsedVipCouponListItem = new GARLEZO.Renders.WebItems.Profiles.GetMyCanUsedVipCouponListItem();
            getMyCanUsedVipCouponListItem.Complated += GetMyCanUsedVipCouponListItem_Complated;
            getMyCanUsedVipCouponListItem.Start();

            // Both config requests ignore web exceptions and 404 responses (IsGnoreWebException,
            // IsGnore404).
            ApiBasicItemResultData<RechargeTimeModel> getEndRechange = new ApiBasicItemResultData<RechargeTimeModel>() { Url = "/RechargeTime.json", IsGnoreWebException = true, IsGnore404 = true };
            getEndRechange.Complated += getEndRechangeTime_Complated;
            getEndRechange.Start();

            // Its completion sets initTransferBlock, which RefreshUserInfo polls before applying
            // per-user block counts.
            ApiBasicItemResultData<TransferBlockCountModel> getTransferBlock = new ApiBasicItemResultData<TransferBlockCountModel>() { Url = "/transferblockconfig.json", IsGnoreWebException = true, IsGnore404 = true };
            getTransferBlock.Complated += getTransferBlockCount_Complated;
            getTransferBlock.Start();

            // The upload pacing rules (upload_await_list.json) the upload blocks read.
            new GetUploadAwaitItem().Start();
        }

        /// <summary>
        /// Becomes true once the block config response has arrived; RefreshUserInfo waits up to
        /// about two seconds for it so per-user overrides are applied after the config values, not
        /// overwritten by them.
        /// </summary>
        bool initTransferBlock = false;

        /// <summary>
        /// Applies the config-wide block counts. The same download count is given to both
        /// DownloadZip and DownloadFrame, while the upload count goes to UploadTask.
        /// </summary>
        private void getTransferBlockCount_Complated(object sender, ApiEventArgs<ApiResultBasic<TransferBlockCountModel>> e)
        {
            initTransferBlock = true;
            // The Picture client reads the P fields; every other client type reads the V fields.
            if (System.Windows.Application.Current.GetApp().GetClientType() == GARLEZO.Basic.Models.ClientType.Picture)
            {
                UploadTask.OneTransferMaxItemCount = e.ResultData.Data.UploadP;
                int download = e.ResultData.Data.DownloadP;

                DownloadZip.OneTransferMaxItemCount = download;
                DownloadFrame.OneTransferMaxItemCount = download;
            }
            else
            {
                UploadTask.OneTransferMaxItemCount = e.ResultData.Data.UploadV;
                int download = e.ResultData.Data.DownloadV;

                DownloadZip.OneTransferMaxItemCount = download;
                DownloadFrame.OneTransferMaxItemCount = download;
            }
        }

        /// <summary>
        /// Each bound is copied into RechargeUC only when present, so a missing BeginTime or
        /// EndTime leaves that static value as it was.
        /// </summary>
        private void getEndRechangeTime_Complated(object sender, ApiEventArgs<ApiResultBasic<RechargeTimeModel>> e)
        {
            if (e.ResultData.Data.BeginTime.HasValue)
            {
                RechargeUC.SBeginTime = e.ResultData.Data.BeginTime.Value.GetDateTime();
            }
            if (e.ResultData.Data.EndTime.HasValue)
            {
                RechargeUC.SEndTime = e.ResultData.Data.EndTime.Value.GetDateTime();
            }
        }

        /// <summary>
        /// Builds the list of activatable VIP coupons, ordered by how soon they expire, then
        /// refreshes the title bar so the VIP icon can start animating.
        /// </summary>
        private void GetMyCanUsedVipCouponListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<MyCouponResultModel>>> e)
        {
            // Only coupons with TransferCount at least ActivateTransferCount are kept; a null
            // server list is treated as empty.
            var ll = (e.ResultData.Data ?? new List<MyCouponResultModel>()).Where(m => m.TransferCount >= m.ActivateTransferCount).ToList();
            ll.Sort((l, r) =>
            {
                var ltime = l.ExpiryDate;
                var rtime = r.ExpiryDate;
                // A non-positive expiry is mapped to long.MaxValue so coupons without an expiry
                // sort last. For example, expiries 500, 0 and 300 sort as 300, 500, 0, and index 0
                // is the coupon used for the icon and activation.
                if (ltime <= 0)
                    ltime = long.MaxValue;

                if (rtime <= 0)
                    rtime = long.MaxValue;
                return ltime.CompareTo(rtime);
            });
            myCanUsedVipCouponList = ll;

            // RefreshUserInfo touches UI elements, so it is marshalled to this control's
            // dispatcher.
            Dispatcher.Invoke(RefreshUserInfo);
        }

        /// <summary>
        /// Raised for a transfer whose target folder hit a Windows permission error. It shows a
        /// dialog offering customer service or a self-help guide page.
        /// </summary>
        private void TransferItemBase_Static_FolderAuthErrored(object sender, TransferItemBase e)
        {
            // Only Download and Download_SourceChaiper get a name; for any other category the name
            // stays empty and the message starts directly with the failure text.
            string transferName = "";
            switch (e.Cate)
            {
                case TransferType.Download: transferName = "下载"; break;
                case TransferType.Download_SourceChaiper: transferName = "下载源包"; break;
                default:
                    break;
            }

            MsgBoxEx.ShowMsg(this, transferName + "失败\n原因: 可能路径文件夹存在windows权限问题\n请联系客服协助处理或自助处理", "提示", new List<MsgHandler>()
            {
                new MsgHandler("联系客服",()=>{
                    new QQ().CallQQ();
                },null),
                new MsgHandler("自助处理",()=>{
                    WebSiteStart.Start(ConstText.DefaultAliyunHost + "/operate-guide.html?t=pd","",false,false);
                },null){ Category=MsgBoxButtonCategory.Blue}
            }, 0, null, null, mbm =>
            {
                mbm.UniqueId = "transfer_auth_error";
                mbm.HideClose = false;
                mbm.DefaultHandler = 4;
            });
        }
        #endregion 构造函数

        #region 方法
        /// <summary>
        /// Rerun whenever the server time offset changes, because RefreshUserInfo writes time_equa
        /// and other time-dependent values to the plugin ini.
        /// </summary>
        private void GetServerTimeItem_TimeEquaChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(RefreshUserInfo);
        }

        /// <summary>
        /// Only these two handlers are removed on unload; VpsChanged is re-added in
        /// TitleBar_Loaded, which first removes it to avoid a duplicate.
        /// </summary>
        private void TitleBar_Unloaded(object sender, RoutedEventArgs e)
        {
            GARLEZO.Client.Services.WebSockets.NotifyController.VpsChanged -= NotifyController_VpsChanged;
            GetServerTimeItem.TimeEquaChanged -= GetServerTimeItem_TimeEquaChanged;
        }

        /// <summary>
        /// Copies the pushed VPS fields onto the current user and redraws. With no current user the
        /// notification is dropped.
        /// </summary>
        private void NotifyController_VpsChanged(object sender, VpsModel e)
        {
            var ll = System.Windows.Application.Current.GetApp()?.CurrentUser;
            if (ll != null)
            {
                ll.VpsEnabled = e.VpsEnabled;
                ll.VpsBeginTime = e.VpsBeginTime;
                ll.VpsEndTime = e.VpsEndTime;
                ll.VpsMachines = e.VpsMachines;

                Dispatcher.Invoke(RefreshUserInfo);
            }
        }

        /// <summary>
        /// Records the Model1 count and the server-side day it was counted, then writes both to the
        /// plugin ini under the same keys RefreshUserInfo writes. Returns silently when no user is
        /// logged in.
        /// </summary>
        internal static void RefreshMode1Count(int count)
        {
            var user = System.Windows.Application.Current.GetApp()?.CurrentUser;
            if (user == null)
                return;
            user.Model1Count = count;
            // Local time is shifted by the server offset TimeEqua (seconds) before taking the
            // date. For example, at local 23:30 with TimeEqua 3600 the shifted time is 00:30 next
            // day, so the next day's date is stored.
            user.TaskDay = (DateTime.Now + TimeSpan.FromSeconds(GetServerTimeItem.TimeEqua)).Date.GetServerTime();

            System.Windows.Application.Current.GetApp().UpdatePluginIni(new Dictionary<string, string>
                {
                    ["model1count"] = user.Model1Count.ToString(),
                    ["lastupdatetime"] = user.TaskDay.ToString()
                });
        }

        /// <summary>
        /// Starts the user-info and coupon-count requests together; neither waits for the other.
        /// User info leads to RefreshUserInfo, and the coupon count goes through the CouponCount
        /// setter.
        /// </summary>
        private void UpdateUserInfo()
        {
            GetUserInfoItem getUserInfoItem = new GetUserInfoItem() { };
            getUserInfoItem.Complated += GetUserInfoItem_Complated;
            getUserInfoItem.Start();

            GetCouponCountItem getCouponCountItem = new GetCouponCountItem();
            getCouponCountItem.Complated += GetCouponCountItem_Complated;
            getCouponCountItem.Start();
        }

        private void GetCouponCountItem_Complated(object sender, ApiEventArgs<ApiResultBasic<CouponCountModel>> e)
        {
            CouponCount = e.ResultData.Data;
        }

        /// <summary>
        /// Redraws the title bar from app.CurrentUser and pushes derived settings to static
        /// services and the plugin ini. It runs after login and again on time, VPS and coupon-list
        /// changes, so each step sets the same state from scratch. It is async void and resumes on
        /// the UI thread after each await.
        /// </summary>
        public async void RefreshUserInfo()
        {
            IRenderApp app = System.Windows.Application.Current.GetApp();
            // Polls every 100 ms until a user has been stored, which GetUserInfoItem_Complated
            // does; any caller arriving earlier waits here.
            while (app.CurrentUser == null)
            {
                await Task.Delay(100);
            }

            txtUserName.Text = app.GetUserName();
            var moneyText = app.GetBlance().GrossToFloatMoneyText();
            txtBlance.Text = moneyText;
            // client is used below as an index into two-element arrays, so it must be 0 or 1. Per
            // the branch comments further down, 0 is video and 1 is picture.
            int client = app.GetClientType();

            #region 积分
            txtBPT.Text = txtBP.Text = app.CurrentUser.bonus_points.ToString();
            #endregion 积分

            var user = app.CurrentUser;

            #region VPS
            // VPS details are shown only for client type 1. For client 0 with VPS enabled the
            // visibilities are left as they were.
            if (user.VpsEnabled)
            {
                if (app.GetClientType() == 1)
                {
                    vpsinfo.Visibility = Visibility.Visible;
                    vpsMI.Visibility = Visibility.Visible;
                    vpsMachineCount.Text = user.VpsMachines.ToString();
                }
            }
            else
            {
                vpsinfo.Visibility = Visibility.Collapsed;
                vpsMI.Visibility = Visibility.Collapsed;
            }
            // For client type 1 this runs after the block above, so gridHehe is shown and vpsinfo
            // ends up collapsed whatever the VPS state.
            if (app.GetClientType() == 1)
            {
                gridHehe.Visibility = Visibility.Visible;
                vpsinfo.Visibility = Visibility.Collapsed;
            }
            #endregion VPS

            // Picks the version property names for this client type: index 0 reads the video keys
            // and index 1 the picture keys.
            var vipprop = new string[] { "client_video_version", "client_picture_version" }[client];
            var vippluginprop = new string[] { "client_video_plugin_version", "client_picture_plugin_version" }[client];

            #region 记录用户VIP等级
            // Copies the VIP level and plugin level into the saved login model, and saves only if
            // at least one non-empty value was written.
            if (user.Properties?.ContainsKey(vipprop) == true || user.Properties?.ContainsKey(vippluginprop) == true)
            {
                var storage = LocalStorage.GetLoginModel();
                if (storage != null)
                {
                    if (storage.Properties == null)
                        storage.Properties = new Dictionary<string, string>();
                    bool isChanged = false;
                    if (user.Properties?.TryGetValue(vipprop, out var level) == true && !string.IsNullOrEmpty(level))
                    {
                        storage.Properties["level"] = level;
                        isChanged = true;
                    }
                    if (user.Properties?.TryGetValue(vippluginprop, out var pluginlevel) == true && !string.IsNullOrEmpty(pluginlevel))
                    {
                        storage.Properties["plugin_level"] = pluginlevel;
                        isChanged = true;
                    }
                    if (isChanged)
                        LocalStorage.SaveLogin();
                }
            }
            #endregion 记录用户VIP等级

            #region 设置宽带带宽
            // Per-user settings come from the Properties dictionary. When it is null, only the
            // data center is reset to 0 and none of the transfer settings below change.
            if (user.Properties != null)
            {
                string taskArea = null;
                if (client == 1 && user.Properties.ContainsKey("pic_task_area"))
                {
                    taskArea = user.Properties["pic_task_area"];
                }
                else if (client == 0 && user.Properties.ContainsKey("vdo_task_area"))
                {
                    taskArea = user.Properties["vdo_task_area"];
                }

                // Any value other than "0" turns block hashing on; "0" turns it off.
                if (user.Properties.ContainsKey("upload_block_hash"))
                {
                    TransferItemBase.IsUploadBuildHash = user.Properties["upload_block_hash"] != "0";
                }
                if (user.Properties.ContainsKey("download_block_hash"))
                {
                    TransferItemBase.IsDownloadBuildHash = user.Properties["download_block_hash"] != "0";
                }
                // Called after the server values so that a checked checkbox forces hashing back on
                // even when the server sent "0".
                ckDown_Click(null, null);
                ckUp_Click(null, null);

                // 10 tries at 200 ms wait at most about 2 s for the block config. If it has not
                // arrived by then, the per-user values are applied anyway and a later config
                // response overwrites them.
                for (int i = 0; i < 10; i++)//wait for 2s
                {
                    if (initTransferBlock)
                        break;
                    await Task.Delay(200);
                }
                // The per-user upload count applies only if it parses and lies in 2..20. For
                // example, "8" replaces the config value, while "25" or "x" leaves it unchanged.
                if (user.Properties.TryGetValue("upload_block_count", out var uploadblockcount)
                    && int.TryParse(uploadblockcount, out var iuploadblockcount)
                    && iuploadblockcount >= 2 && iuploadblockcount <= 20)
                {
                    if (UploadTask.OneTransferMaxItemCount != iuploadblockcount)
                    {
                        Logger.Info.LogFast("upload block count changed:", new LoggerArgs(iuploadblockcount));
                    }
                    UploadTask.OneTransferMaxItemCount = iuploadblockcount;
                }

                // The per-user download count must lie in 5..30, and it updates only
                // DownloadFrame; DownloadZip keeps the config value.
                if (user.Properties.TryGetValue("download_block_count", out var downloadblockcount)
                    && int.TryParse(downloadblockcount, out var idownloadblockcount)
                    && idownloadblockcount >= 5 && idownloadblockcount <= 30)
                {
                    if (DownloadFrame.OneTransferMaxItemCount != idownloadblockcount)
                    {
                        Logger.Info.LogFast("download block count changed:", new LoggerArgs(idownloadblockcount));
                    }
                    DownloadFrame.OneTransferMaxItemCount = idownloadblockcount;
                }

                // Holds the previous data center. When taskArea is null, the string comparison below
                // is always unequal, so TaskDataCenterChanged fires on every refresh for this
                // client.
                var oldDataCenter = CreateTaskService.DataCenter;
                // A taskArea that does not parse as an integer is swallowed by the catch, so
                // DataCenter keeps its old value.
                if (taskArea != null)
                {
                    try
                    {
                        CreateTaskService.DataCenter = int.Parse(taskArea);
                    }
                    catch (Exception) { }
                }
                // Compared as text against the previous number. For example, old 2 and "2" raise
                // nothing, while "3" raises TaskDataCenterChanged.
                if (taskArea != oldDataCenter.ToString())
                {
                    TaskDataCenterChanged?.Invoke(this, EventArgs.Empty);

                    if ((app.IsSandBox || app.IsRealPwdModel) && CreateTaskService.DataCenter != 0)
                    {
                        txtDCShow.Visibility = Visibility.Visible;
                        // Maps the data center number to a letter: 1 shows A, 3 shows C.
                        txtDCShow.Text = $"任务区域：{((char)((int)'A' + CreateTaskService.DataCenter - 1))}区";
                    }
                }
            }
            else
            {
                CreateTaskService.DataCenter = 0;
            }
            #endregion 设置宽带带宽

            // Copies the AiWall switch onto the user as a property flag, defaulting to false when
            // the static switch is null.
            user.SetPropKeyStatus("__ShowAiWall", ApiBasicItemChooseIpEx.StaticTempSwitch?.AiWall ?? false);

            // Values written below as usertype, levelclasses and leveltype. VIP users keep
            // usertype 1; the non-VIP branch sets it to 0.
            int ulevel1 = 1;
            int ulevel2 = 0;
            int ulevel2plus = 0;

            #region 界面VIP图标
            // The VIP icon follows the level for the running client type only, so a video VIP
            // using the picture client falls into the non-VIP branch.
            if (user.videolevel2 >= 1 && client == 0)//视频
            {
                // At level 1 with an activatable coupon, the animated icon shows the level of the
                // earliest-expiring coupon, inviting activation through ExchangeIconUC_Click.
                if (user.videolevel2 == 1 && myCanUsedVipCouponList != null && myCanUsedVipCouponList.Count > 0)
                {
                    imgLevel2.IconStream = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(iconFormat, pngs[myCanUsedVipCouponList[0].VipLevel]))));
                    imgLevel2.IsRunStoryboard = true;
                }
                else
                {
                    // Otherwise a static icon for the user's own level is shown and the animation
                    // is stopped.
                    imgLevel2.Background = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(iconFormat, pngs[user.videolevel2]))));
                    imgLevel2.IsRunStoryboard = false;
                }
                imgLevel2.Visibility = Visibility.Visible;
                if (user.videolevel2 == 1)
                {
                    gridVipUpgrade.Visibility = Visibility.Visible;
                }
                ulevel2 = user.videolevel2;
                ulevel2plus = user.videolevel2type;
            }
            else if (user.picturelevel2 >= 1 && client == 1)//图片
            {
                if (user.picturelevel2 == 1 && myCanUsedVipCouponList != null && myCanUsedVipCouponList.Count > 0)
                {
                    imgLevel2.IconStream = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(iconFormat, pngs[myCanUsedVipCouponList[0].VipLevel]))));
                    imgLevelGrid.ToolTip = "您有待激活的VIP券可使用，点击即可激活！";
                    imgLevel2.IsRunStoryboard = true;
                }
                else
                {
                    imgLevel2.Background = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(iconFormat, pngs[user.picturelevel2]))));
                    imgLevelGrid.ToolTip = null;
                    imgLevel2.IsRunStoryboard = false;
                }
                imgLevel2.Visibility = Visibility.Visible;

                if (user.picturelevel2 == 1)
                {
                    gridVipUpgrade.Visibility = Visibility.Visible;
                }

                ulevel2 = user.picturelevel2;
                ulevel2plus = user.picturelevel2type;
            }
            else
            {
                // Non-VIP users: the icon is hidden and the upgrade entry shown.
                imgLevel2.Visibility = Visibility.Collapsed;
                imgLevelGrid.Visibility = Visibility.Collapsed;

                gridVipUpgrade.Visibility = Visibility.Visible;

                ulevel1 = 0;
                // levelclasses becomes the base level plus one; for example, a picture client user
                // with picturelevel 2 writes 3.
                ulevel2 = (client == 1 ? user.picturelevel : user.videolevel) + 1;
            }
            #endregion 界面VIP图标


            // Falls back to line tag "A" when there are no properties or no user_line_tag key.
            if (user.Properties == null || !user.Properties.TryGetValue("user_line_tag", out var lineTag))
            {
                lineTag = "A";
            }
            CreateTaskService.UserLineTag = lineTag;

            // Snapshot of user state for the plugin ini, rewritten on every refresh.
            app.UpdatePluginIni(new Dictionary<string, string>()
            {
                ["username"] = user.Username,
                ["levelcan"] = user.CanHighSpeedMode ? "1" : "0",
                ["usertype"] = ulevel1.ToString(),
                ["levelclasses"] = ulevel2.ToString(),
                ["leveltype"] = ulevel2plus.ToString(),
                ["min-version"] = System.Windows.Application.Current.GetKxPluginVersion(),
                ["model1count"] = user.Model1Count.ToString(),
                ["lastupdatetime"] = user.TaskDay.ToString(),
                ["vps_start_time"] = user.VpsBeginTime.ToString(),
                ["vps_area"] = user.VpsMachineThread == 0 || user.VpsMachineThread == 32 ? "b" : "a",
                ["vps_end_time"] = user.VpsEndTime.ToString(),
                ["vps_enable"] = user.VpsEnabled.ToString(),
                ["vps_machine_limit"] = user.VpsMachines.ToString(),

                ["time_equa"] = GetServerTimeItem.TimeEqua.ToString(),
                ["144"] = user.Properties?.ContainsKey("double11_act1") == true && user.Properties["double11_act1"].ToLower() == "true" ? "1" : "0",

                ["is_limit_company"] = GARLEZO.Renders.WebItems.Profiles.GetCompanyLimitConfigItem.CompanyList.Contains(app.CurrentUser.Id) || GARLEZO.Renders.WebItems.Profiles.GetCompanyLimitConfigItem.CompanyList.Contains(app.CurrentUser.ParentId) ? "1" : "0",
                ["user_line_tag"] = lineTag,
            });

            #region 首次登录提示
            // The balance and VIP-expiry prompts appear at most once per TitleBar instance, on its
            // first refresh.
            if (!firstLoadedUsers)
            {
                firstLoadedUsers = true;
                // Only Member and Agent_Lvl1 users get the points area and these prompts.
                if (user.Type == UserType.Member || user.Type == UserType.Agent_Lvl1)
                {
                    titlebps.Visibility = Visibility.Visible;

                    string blancetip = null;
                    // A negative balance gives the overdue text; otherwise anything below 500
                    // gives the low-balance text.
                    if (app.GetBlance() < 0L)
                    {
                        blancetip = "您的账户已欠费，为避免影响后续操作，请尽快充值~";
                    }
                    else if (app.GetBlance() < 500)
                    {
                        blancetip = "您的账户余额过低，为避免影响后续操作，请尽快充值~";
                    }
                    List<MsgModel> msgList = new List<MsgModel>();
                    if (!string.IsNullOrEmpty(blancetip))
                    {
                        LocalStorage.AddNotify(new NotifyModel { Content = blancetip, AddTime = DateTime.Now.GetServerTime(), Type = 2 });
                        msgList.Add(new MsgModel() { Content = blancetip, MsgType = MsgType.Balance });
                    }
                    long endtimestamp = 0;
                    string vipshow = "";

                    // Only VIP levels above 1 on the matching client type are checked for expiry;
                    // level 1 leaves endtimestamp at 0, which skips the check.
                    if (user.picturelevel2 > 1 && client == 1)
                    {
                        endtimestamp = user.picturelevel2endtime;
                        vipshow = UserCenterUC.StaticGetVipShow(user.picturelevel2);
                    }
                    else if (user.videolevel2 > 1 && client == 0)
                    {
                        endtimestamp = user.videolevel2endtime;
                        vipshow = UserCenterUC.StaticGetVipShow(user.videolevel2);
                    }

                    // The reminder fires when the end time is valid and less than 7 days from now.
                    // Each reminder is stored as a notification and also queued for the dialog.
                    if (endtimestamp != 0 && endtimestamp.IsValidTimeStamp() && (endtimestamp.GetDateTime() - DateTime.Now) < TimeSpan.FromDays(7))
                    {
                        string vip7dayEndTip = $"您的{vipshow}即将在{endtimestamp.GetDateText()}日到期，为了避免影响您的会员权益，快来续费会员，继续享受特权吧~";
                        LocalStorage.AddNotify(new NotifyModel { Content = $"您的{vipshow}即将在{endtimestamp.GetDateText()}到期，快来续费吧~", AddTime = DateTime.Now.GetServerTime(), Type = 2 });
                        msgList.Add(new MsgModel() { Content = vip7dayEndTip, MsgType = MsgType.Vips });
                    }
                    // All queued messages are shown in a single modal dialog owned by the main
                    // window.
                    if (msgList.Count > 0)
                    {
                        (new MultiMsgBox() { MsgList = msgList, Owner = System.Windows.Application.Current.MainWindow }).ShowDialog();
                    }
                }
            }
            #endregion 首次登录提示

            // Runs last, so for these user types it overrides the upgrade entry that the VIP
            // branches above may have made visible.
            if (user.Type == UserType.Vip || user.Type == UserType.Partner_SendP)
            {
                btnBP.Visibility = Visibility.Collapsed;
                gridVipUpgrade.Visibility = Visibility.Collapsed;
            }

            fsvip.Visibility = FsVipEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// True while the first user-info request is pending; TitleBar_Loaded reads it after one
        /// second to decide whether to start the spinner.
        /// </summary>
        bool isfirstloadinguserinfo;

        /// <summary>
        /// Enables or disables both handle lists and keeps isfirstloadinguserinfo as the inverse.
        /// </summary>
        private void HandleEnabled(bool enabled)
        {
            spLeftHandleList.IsEnabled = spHandleList.IsEnabled = enabled;
            isfirstloadinguserinfo = !enabled;
        }

        /// <summary>
        /// Re-enables the handles and hides the loading panel on the UI thread, then stores the
        /// user. That is what releases the waits on CurrentUser in RefreshUserInfo and
        /// TitleBar_Loaded.
        /// </summary>
        private void GetUserInfoItem_Complated(object sender, ApiEventArgs<ApiResultBasic<UserInfoModel>> e)
        {

            Dispatcher.Invoke(() =>
            {
                HandleEnabled(true);
                spLoading.Visibility = Visibility.Collapsed;

                // The user is stored and drawn only when the main window implements IMainWnd;
                // otherwise the handles come back but CurrentUser stays unset.
                if (System.Windows.Application.Current.MainWindow is IMainWnd)
                {
                    var user = e.ResultData.Data;

                    // UpdateUserModel receives the raw response alongside the parsed user.
                    System.Windows.Application.Current.GetApp().CurrentUser = user;
                    System.Windows.Application.Current.GetApp().UpdateUserModel(e.RawData);

                    // These user types never see the recharge entry; GotoRechargeUC_Click also
                    // refuses them.
                    if (user.Type == UserType.Vip || user.Type == UserType.Partner_SendP)
                    {
                        btnRecharge.Visibility = Visibility.Collapsed;
                        t2.Visibility = Visibility.Collapsed;
                        tt.Visibility = Visibility.Collapsed;
                    }
                    RefreshUserInfo();
                }
            });
        }

        /// <summary>
        /// Prepares the bar each time it is loaded, then fetches user info, night mode and mail
        /// state. The later steps await a logged-in user, so they run after
        /// GetUserInfoItem_Complated.
        /// </summary>
        private async void TitleBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (UpgradeService.UpgradeTip)
                bdUpgrade.Visibility = Visibility.Visible;

            // Remove before add so that repeated Loaded events leave exactly one subscription.
            GARLEZO.Client.Services.WebSockets.NotifyController.VpsChanged -= NotifyController_VpsChanged;
            GARLEZO.Client.Services.WebSockets.NotifyController.VpsChanged += NotifyController_VpsChanged;

            GARLEZO.Renders.Services.WebSockets.NotifyController.NightModeChanged -= NotifyController_NightModeChanged;
            GARLEZO.Renders.Services.WebSockets.NotifyController.NightModeChanged += NotifyController_NightModeChanged;
            // The state icons must be loaded before TitleBar_StateChanged runs, because it assigns
            // them as button content.
            max = FindResource("MaxPathG") as PathGeometry;
            normal = FindResource("NormalPathG") as PathGeometry;
            TitleBar_StateChanged(null, null);

            var app = System.Windows.Application.Current.GetApp();
            // System.Timers.Timer raises Elapsed on a pool thread every 1000 ms, which is why
            // Timer_Elapsed goes through the dispatcher.
            if (app.IsRealPwdModel)
            {
                autoDownloadText.Visibility = Visibility.Visible;
                spCrcHashCheck.Visibility = Visibility.Visible;

                Timer timer = new Timer();
                timer.Elapsed += Timer_Elapsed;
                timer.Interval = 1000;
                timer.Start();
            }
            if (app.IsSandBox)
            {
                txtAutoShutdown.Visibility = Visibility.Visible;
            }

            // The window is looked up on each load and the handler is re-attached the same
            // remove-then-add way.
            Window.GetWindow(this).StateChanged -= TitleBar_StateChanged;
            Window.GetWindow(this).StateChanged += TitleBar_StateChanged;

            txtTitle.Text = Title;
            txtUserName.Text = "...";
            txtBlance.Text = "...";

            // Handles stay disabled until the user-info response re-enables them.
            HandleEnabled(false);
            UpdateUserInfo();

            GetNightModeItem getNightMode = new GetNightModeItem();
            getNightMode.Complated += GetNightModeItem_Complated;
            getNightMode.Start();

            // The spinner starts only if user info is still loading after one second, so fast
            // responses never show it; once started it turns a full circle every second.
            await Task.Delay(1000);
            if (isfirstloadinguserinfo)
            {
                DoubleAnimation anima = new DoubleAnimation();
                anima.To = -360;
                anima.RepeatBehavior = RepeatBehavior.Forever;
                anima.Duration = TimeSpan.FromSeconds(1);
                sploadingrotate.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, anima);
            }
            // Mail subscriptions and the mail request need a logged-in user, so they wait for one.
            while (app.CurrentUser == null) { await Task.Delay(100); }
            LocalStorage.LogPlus = app.CurrentUser.GetPropKeyStatus("__LogPlus");
            GARLEZO.Client.Services.WebSockets.NotifyController.NewMailArrived += NotifyController_NewMailArrived;
            GARLEZO.Client.Services.WebSockets.NotifyController.MailClosed += NotifyController_MailClosed;
            MailListUC.MailDeleteStatusNormal += MailListUC_MailDeleteStatusNormal;

            GetInitMailInfosItem getInitMailInfosItem = new GetInitMailInfosItem() { };
            getInitMailInfosItem.Complated += GetInitMailInfosItem_Complated;
            getInitMailInfosItem.Start();

            #region 充值提示
            // Recharge-day reminder for picture-client users with VIP level above 1 who are Member
            // or Agent_Lvl1.
            if (app.GetClientType() == 1 && app.CurrentUser.picturelevel2 > 1)
            {
                if (app.CurrentUser.Type == UserType.Member || app.CurrentUser.Type == UserType.Agent_Lvl1)
                {
                    string rchargeday;
                    DateTime thismonthjs = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

                    // recharge_day "0" means the last day of the current month; for a 30-day month
                    // it becomes "30". A missing key defaults to "16".
                    if (app.CurrentUser.Properties.TryGetValue("recharge_day", out rchargeday))
                    {
                        if (rchargeday == "0")//当前月最后一天
                        {
                            var thismonthendday = thismonthjs.AddMonths(1).AddDays(-1);
                            rchargeday = thismonthendday.Day.ToString();
                        }
                    }
                    else
                    {
                        rchargeday = "16";
                    }

                    // Compared as text with today's day, so a value such as "05" never equals "5".
                    if (rchargeday == DateTime.Now.Day.ToString())
                    {
                        MsgBoxEx.ShowMsg(this, "今天是你的充值日，参与专属充值活动，尽享双倍积分！", "", new List<MsgHandler>()
                        {
                            new MsgHandler("去充值",()=>{
                                (System.Windows.Application.Current.MainWindow as IMainWnd).GotoUC(typeof(RechargeUC), "");
                            },null),
                            new MsgHandler("取消",null,null)
                        },0);
                    }
                }
            }
            #endregion 充值提示
        }

        /// <summary>
        /// A closed mail lowers the badge count by one.
        /// </summary>
        private void NotifyController_MailClosed(object sender, long e)
        {
            mailcount--;
            RefreshMailCount();
        }

        private void MailListUC_MailDeleteStatusNormal(object sender, int e)
        {
            mailcount -= e;
            RefreshMailCount();
        }

        private void NotifyController_NewMailArrived(object sender, MailArriveModel e)
        {
            mailcount++;
            RefreshMailCount();
        }

        /// <summary>
        /// Unread mail count behind the badge: set from the initial request, then raised or lowered
        /// by mail events.
        /// </summary>
        int mailcount = 0;
        /// <summary>
        /// Shows the initial count at once, then waits 20 s in real-password or sandbox mode, or 2
        /// minutes otherwise, before opening a window for each listed mail if ShowMails allows it.
        /// </summary>
        private async void GetInitMailInfosItem_Complated(object sender, ApiEventArgs<ApiResultBasic<InitMailInfoModel>> e)
        {
            Dispatcher.Invoke(() =>
            {
                mailcount = e.ResultData.Data.TotalCount;
                RefreshMailCount();
            });

            var app = System.Windows.Application.Current.GetApp();
            if (app.IsRealPwdModel || app.IsSandBox)
            {
                await Task.Delay(TimeSpan.FromSeconds(20));
            }
            else
            {
                await Task.Delay(TimeSpan.FromMinutes(2));
            }

            if ((sender as GetInitMailInfosItem).ShowMails())
            {
                Dispatcher.Invoke(() =>
                {
                    foreach (var newmail in e.ResultData.Data.List)
                    {
                        MailMsgWnd.SelectedWnd(newmail.Id, newmail.Title, 0, true);
                    }
                });
            }
        }

        /// <summary>
        /// Shows the badge only for a positive count, capped as text: 120 displays "99+", 7
        /// displays "7", and zero or below hides it.
        /// </summary>
        private void RefreshMailCount()
        {
            if (mailcount > 0)
            {
                string count;
                if (mailcount > 99)
                    count = "99+";
                else
                    count = mailcount.ToString();

                bdMailCount.Visibility = Visibility.Visible;
                txtMailCount.Text = count;
            }
            else
            {
                bdMailCount.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 传输线程计数器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Sums current and maximum thread counts over all transfers, split into upload and
            // download, and shows them as "current/max".
            int ucount = 0;
            int utotal = 0;

            int dcount = 0;
            int dtotal = 0;

            foreach (var m in TransferItemBase.TransferItemList)
            {
                // Only Upload and ConvertFile count as upload; every other category is added to
                // the download totals.
                if (m.Cate == TransferType.Upload || m.Cate == TransferType.ConvertFile)
                {
                    ucount += m.GetCurrentThreadCount();
                    utotal += m.MaxThreadCount;
                }
                else
                {
                    dcount += m.GetCurrentThreadCount();
                    dtotal += m.MaxThreadCount;
                }
            }
            Dispatcher.Invoke(() =>
            {
                lUploadThreadCount.Content = $"{ucount}/{utotal}";
                lDownloadThreadCount.Content = $"{dcount}/{dtotal}";
            });
        }

        private void NotifyController_NightModeChanged(object sender, NightModeModel e)
        {
            UpdatePluginIniNightMode();
        }

        /// <summary>
        /// Writes the night-mode state to the plugin ini. Without a night-mode model only the
        /// data-center flag and "0" are written; the begin, end and discount keys are left
        /// untouched.
        /// </summary>
        private void UpdatePluginIniNightMode()
        {
            if (GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode == null)
            {
                var dict = new Dictionary<string, string>();
                dict["nightmode_dc"] = GARLEZO.Renders.Services.WebSockets.NotifyController.NightModeDataCenter ? "1" : "0";
                dict["nightmode"] = "0";
                System.Windows.Application.Current.GetApp().UpdatePluginIni(dict);
            }
            else
            {
                var dict = new Dictionary<string, string>();
                dict["nightmode_dc"] = GARLEZO.Renders.Services.WebSockets.NotifyController.NightModeDataCenter ? "1" : "0";
                dict["nightmode"] = GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode.Enabled ? "1" : "0";
                // Times are written as HHmm; for example, 22:05 becomes "2205" and 7:30 becomes
                // "0730".
                dict["nightmode_begin"] = string.Format("{0:D2}{1:D2}", GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode.SubmitStartTimeT.Hours, GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode.SubmitStartTimeT.Minutes);
                dict["nightmode_end"] = string.Format("{0:D2}{1:D2}", GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode.SubmitEndTimeT.Hours, GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode.SubmitEndTimeT.Minutes);
                dict["nightmode_discount"] = GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode.Discount.ToString();

                System.Windows.Application.Current.GetApp().UpdatePluginIni(dict);
            }
        }

        /// <summary>
        /// Stores the fetched night-mode model and writes it to the ini. A null result is ignored,
        /// keeping any previous model and ini values.
        /// </summary>
        private void GetNightModeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<NightModeModel>> e)
        {
            if (e.ResultData.Data == null)
                return;
            GARLEZO.Renders.Services.WebSockets.NotifyController.NightMode = e.ResultData.Data;

            UpdatePluginIniNightMode();
        }

        /// <summary>
        /// Shows the geometry for the window's current state on the state button. Minimized leaves
        /// the button content unchanged.
        /// </summary>
        private void TitleBar_StateChanged(object sender, EventArgs e)
        {
            switch (Window.GetWindow(this).WindowState)
            {
                case WindowState.Normal: btnState.Content = normal; break;
                case WindowState.Maximized: btnState.Content = max; break;
                case WindowState.Minimized:
                default:
                    break;
            }
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }
        private PathGeometry max;
        private PathGeometry normal;
        /// <summary>
        /// Normal becomes Maximized; any other state, including Minimized, becomes Normal.
        /// </summary>
        private void ChangeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this).WindowState == WindowState.Normal)
            {
                Window.GetWindow(this).WindowState = WindowState.Maximized;
            }
            else
            {
                Window.GetWindow(this).WindowState = WindowState.Normal;
            }
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
        private void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            Logout?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler Logout;
        public event EventHandler OptionalBtnClick;
        /// <summary>
        /// Opens the recharge page unless the user type is one that has no recharge entry, then
        /// sets user.IsChecked to false.
        /// </summary>
        private void GotoRechargeUC_Click(object sender, RoutedEventArgs e)
        {
            var cUser = System.Windows.Application.Current.GetApp().CurrentUser;
            if (cUser.Type == UserType.Vip || cUser.Type == UserType.Partner_SendP)
                return;
            if (System.Windows.Application.Current.MainWindow is IMainWnd imw)
            {
                imw.GotoUC(typeof(RechargeUC));
                user.IsChecked = false;
            }
        }

        private void GotoAntiVirusUC_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow is IMainWnd imw)
            {
                imw.GotoUC(typeof(AntiVirusUC));
                user.IsChecked = false;
            }
        }

        /// <summary>
        /// The upgrade badge is re-evaluated after subscribers run, since they may change
        /// UpgradeService.UpgradeTip.
        /// </summary>
        private void OptionalBtn_Click(object sender, RoutedEventArgs e)
        {
            OptionalBtnClick?.Invoke(this, EventArgs.Empty);
            bdUpgrade.Visibility = UpgradeService.UpgradeTip ? Visibility.Visible : Visibility.Collapsed;
        }

        private void NotifyBtn_Click(object sender, RoutedEventArgs e)
        {
            var notifyWnd = new NotifiesWnd();
            notifyWnd.Owner = Window.GetWindow(this);
            notifyWnd.ShowDialog();
        }

        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.ShutdownApp();
        }

        private void GotoRPacket_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow is IMainWnd imw)
            {
                imw.GotoUC(typeof(UserCenterUC), "packet-r");
                user.IsChecked = false;
            }
        }

        private void GotoNewVipWebSite_Click(object sender, RoutedEventArgs e)
        {
            WebSiteStart.Start(GARLEZO.Basic.Services.WebApis.ApiBasic.BuilderDefaultHost() + "/home/index.html#/vip/new-vip", "升级", false, true);
            user.IsChecked = true;
        }

        private void GotoUserCenterUC_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow is IMainWnd imw)
            {
                imw.GotoUC(typeof(UserCenterUC));
                user.IsChecked = false;
            }
        }

        private void BalanceText_Click(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows the upgrade details only when the current upgrade has a non-empty tip message.
        /// </summary>
        private void UpgradeBorderClick(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(GARLEZO.Renders.WebItems.Servers.GetServerUpgradeItem.CurrentUpgrade?.TipMsg))
            {
                MsgBoxEx.ShowMsg(this, GARLEZO.Renders.WebItems.Servers.GetServerUpgradeItem.CurrentUpgrade.TipMsg, "服务更新", null, 0);
            }
        }

        /// <summary>
        /// Shows the maintenance banner with its start time as HH:mm and its duration. With no
        /// current upgrade nothing changes.
        /// </summary>
        private void GetServerUpgradeItem_RepairShowTip(object sender, int e)
        {
            Dispatcher.Invoke(() =>
            {
                if (GARLEZO.Renders.WebItems.Servers.GetServerUpgradeItem.CurrentUpgrade != null)
                {

                    bdUpgradeTip.Visibility = Visibility.Visible;
                    tipdetail.Visibility = string.IsNullOrEmpty(GARLEZO.Renders.WebItems.Servers.GetServerUpgradeItem.CurrentUpgrade.TipMsg) ? Visibility.Collapsed : Visibility.Visible;
                    txtUpgradeTime.Text = GARLEZO.Renders.WebItems.Servers.GetServerUpgradeItem.CurrentUpgrade.RepairTime.GetDateTime().ToString("HH:mm");
                    txtUpgradeTimespan.Text = GARLEZO.Renders.WebItems.Servers.GetServerUpgradeItem.CurrentUpgrade.TimeSpan.ToString();
                }
            });
        }

        /// <summary>
        /// Shows a waiting message box that isCompleted can end early. Both buttons set it, and
        /// logout also signs the user out of the main window.
        /// </summary>
        private async void GetServerUpgradeItem_RepairStart(object sender, EventArgs e)
        {

            // Shared by reference with the dialog so a button press can tell ShowMsgWait to stop
            // waiting.
            CanReference<bool> isCompleted = new CanReference<bool>(false);
            await MsgBoxEx.ShowMsgWait(this, 10000, "即将退出", "服务更新",
                new List<MsgHandler>()
                {
                    new MsgHandler("注销",async ()=>{
                        isCompleted.Value = true;
                        // The short delay lets the dialog react to isCompleted before logout
                        // starts.
                        await Task.Delay(100);
                        (System.Windows.Application.Current.MainWindow as IMainWnd)?.NoCheckLogout();//不提示确定退出登录，直接退出登录
                    },null),
                    new MsgHandler("关闭",()=>{
                        isCompleted.Value = true;
                    },null)
                }, isCompleted);
        }

        private void CloseUpgradeTipInfo_Click(object sender, RoutedEventArgs e)
        {
            bdUpgradeTip.Visibility = Visibility.Collapsed;
        }

        private void btnBPTo_Click(object sender, RoutedEventArgs e)
        {
            WebSiteStart.Start(ConstText.DefaultAliyunHost + "/home/index.html#/my-integral/integral-store", null, false, true);
        }
        #endregion 事件处理
        #region 断网
        /// <summary>
        /// Clears every auto-shutdown choice and turns the setting off.
        /// </summary>
        private void CancelAutoShutdown_Click(object sender, RoutedEventArgs e)
        {
            SetMenuItemTrue(null);
            TransferItemBase.AutoShutdownSetting = AutoShutdownCate.Nothing;
        }

        /// <summary>
        /// Unchecks and re-enables each checkable item except sender, then disables sender so the
        /// chosen option cannot be picked twice. With null, every item becomes selectable again.
        /// Every item in the menu must be a MenuItem for the cast in the loop.
        /// </summary>
        private void SetMenuItemTrue(object sender)
        {
            foreach (MenuItem menuItem in cmAutoShutdown.Items)
            {
                if (menuItem.IsCheckable && menuItem != sender)
                {
                    menuItem.IsChecked = false;
                    menuItem.IsEnabled = true;
                }
            }
            if (sender is MenuItem menuItem1)
            {
                menuItem1.IsEnabled = false;
            }
        }

        private void UploadAutoShutdown_Click(object sender, RoutedEventArgs e)
        {
            SetMenuItemTrue(sender);
            TransferItemBase.AutoShutdownSetting = AutoShutdownCate.Upload;
        }

        private void DownloadAutoShutdown_Click(object sender, RoutedEventArgs e)
        {
            SetMenuItemTrue(sender);
            TransferItemBase.AutoShutdownSetting = AutoShutdownCate.Download;
        }

        private void AllAutoShutdown_Click(object sender, RoutedEventArgs e)
        {
            SetMenuItemTrue(sender);
            TransferItemBase.AutoShutdownSetting = AutoShutdownCate.All;
        }

        private void txtAutoShutdown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cmAutoShutdown.IsOpen = true;
        }
        #endregion 断网

        private void WebSiteToVideo_Click(object sender, RoutedEventArgs e)
        {
            WebSiteStart.Start("http://www.render-site.example/rendering-video.html", "", false, false);
        }

        /// <summary>
        /// Only switches download hashing on when checked; RefreshUserInfo also calls it after
        /// applying the server value.
        /// </summary>
        private void ckDown_Click(object sender, RoutedEventArgs e)
        {
            if (ckDown.IsChecked == true)
            {
                TransferItemBase.IsDownloadBuildHash = true; 
            }
        }

        private void ckUp_Click(object sender, RoutedEventArgs e)
        {
            if (ckUp.IsChecked == true)
            {
                TransferItemBase.IsUploadBuildHash = true;
            }
        }

        /// <summary>
        /// Acts only while the icon is animating and a coupon is available. It opens the activation
        /// window for the earliest-expiring coupon and, on a true result, shows that coupon's level
        /// as a static icon.
        /// </summary>
        private void ExchangeIconUC_Click(object sender, RoutedEventArgs e)
        {
            if (!imgLevel2.IsRunStoryboard || myCanUsedVipCouponList == null || myCanUsedVipCouponList.Count < 1)
            {
                return;
            }

            VipCouponActivePromptWnd vipCouponActivePromptWnd = new VipCouponActivePromptWnd(myCanUsedVipCouponList[0]);
            var res = vipCouponActivePromptWnd.ShowDialog();
            if (res == true)
            {
                imgLevel2.Background = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(iconFormat, pngs[myCanUsedVipCouponList[0].VipLevel]))));
                imgLevel2.IsRunStoryboard = false;
            }
        }

        private void ChangePwd_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new ChangePwdWnd();
            wnd.Owner = Window.GetWindow(this);
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wnd.ShowDialog();
        }
        /// <summary>
        /// Handler for UserCenterUC.StopVipIconEvent: shows the static icon for vipLevel and stops
        /// the animation, as a successful activation does.
        /// </summary>
        public void StopVipIconAnimation(int vipLevel)
        {
            imgLevel2.Background = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(iconFormat, pngs[vipLevel]))));
            imgLevel2.IsRunStoryboard = false;
        }
    }
}
