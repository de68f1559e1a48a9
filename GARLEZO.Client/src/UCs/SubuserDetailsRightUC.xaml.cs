/*
 * Holds one subuser's data for display and selection. Identity, quotas and balances are plain
 * auto-properties, while the priority, switch and status setters go through the base class's Set
 * with their property name. StatusShow, Pic and Vdo are worked out on every read: Pic and Vdo pick
 * quota or balance by the logged-in user's type and scale it down by 100.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Client.ViewModels;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Client.Views.Widgets;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Windows;

namespace GARLEZO.Client.Views.UCs
{
    #region 显示关系VM
    /// <summary>
    /// Adds the subuser's fields to the selectable base view model.
    /// </summary>
    public class SubuserVM : CanSelectedVM
    {
        /// <summary>
        /// Backing fields for the properties whose setters call Set.
        /// </summary>
        private int _TaskPriority_private;
        private bool _UseCoupon_private;
        private bool _CanDownloadZip_private;
        private int _Status_private;
        private bool _UseFree_private;
        private bool _UseRender96Time_private;

        public long Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public long PictureQuota { get; set; }
        public long VideoQuota { get; set; }
        public int TaskPriority
        {
            get { return _TaskPriority_private; }
            set { Set(ref _TaskPriority_private, value, "TaskPriority"); }
        }
        public bool UseCoupon
        {
            get { return _UseCoupon_private; }
            set { Set(ref _UseCoupon_private, value, "UseCoupon"); }
        }
        public bool CanDownloadZip
        {
            get { return _CanDownloadZip_private; }
            set { Set(ref _CanDownloadZip_private, value, "CanDownloadZip"); }
        }
        public int Status
        {
            get { return _Status_private; }
            set { Set(ref _Status_private, value, "Status"); }
        }
        /// <summary>
        /// Only a Status of 1 shows "已启用" (enabled); 0 and every other value show "已禁用" (disabled).
        /// </summary>
        public string StatusShow { get { return Status == 1 ? "已启用" : "已禁用"; } }
        public long BalancePicture { get; set; }
        public long BalanceVideo { get; set; }
        public string Pic
        {
            get
            {
                // A Corp user sees PictureQuota and any other user type sees BalancePicture; the
                // stored value is in hundredths, so 12345 becomes 123.45.
                var value = (IRenderAppEx.GetApp(Application.Current).CurrentUser.Type == UserType.Corp ? PictureQuota : BalancePicture) / 100.000;
                // "0.##" keeps at most two decimals and drops trailing zeros, so 100 shows as "1"
                // and 150 as "1.5".
                return value.ToString("0.##");
            }
        }
        public string Vdo
        {
            get
            {
                // Same rule as Pic, using VideoQuota for Corp users and BalanceVideo otherwise.
                var value = (IRenderAppEx.GetApp(Application.Current).CurrentUser.Type == UserType.Corp ? VideoQuota : BalanceVideo) / 100.000;
                return value.ToString("0.##");
            }
        }
        public bool UseFree
        {
            get { return _UseFree_private; }
            set { Set(ref _UseFree_private, value, "UseFree"); }
        }
        public bool UseRender96Time
        {
            get { return _UseRender96Time_private; }
            set { Set(ref _UseRender96Time_private, value, "UseRender96Time"); }
        }
    }
    #endregion
}
