/*
 * Holds view-model types for a recharge page: a recharge history row, a selectable coupon, and a
 * family of selectable recharge-gift activities. Each activity subclass adds the display fields
 * that its kind of offer needs.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Views.App;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// A flat row of display values. Most fields are preformatted strings.
    /// </summary>
    class RechargeListItemVM
    {
        public long Id { get; set; }
        public string PayId { get; set; }
        public string PayTime { get; set; }
        public string PayType { get; set; }
        public string Money { get; set; }
        public string Song { get; set; }
        public double task96timecost { get; set; }
        public int Method { get; set; }
    }
    /// <summary>
    /// A selectable coupon. Only CouponTitle and Enabled go through the base class Set helper; the
    /// other properties are plain.
    /// </summary>
    class RechargeCouponVM : GARLEZO.Basic.ViewModels.CanSelectedVM
    {
        public int Type { get; set; }
        public int MinRechargeValue { get; set; }  //最低充值金额
        /// <summary>
        /// The display form of MinRechargeValue, kept next to the numeric value used for
        /// comparison.
        /// </summary>
        public string MinRechargeValueShow { get; set; }
        public int Amount { get; set; }
        private string _CouponTitle_private;

        /// <summary>
        /// 卡券名称
        /// </summary>
        public string CouponTitle
        {
            get { return _CouponTitle_private; }
            set { Set(ref _CouponTitle_private, value); }
        }
        private bool _Enabled_private;

        /// <summary>
        /// Goes through Set like CouponTitle, unlike the other plain properties.
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled_private; }
            set
            {
                Set(ref _Enabled_private, value);
            }
        }

        /// <summary>
        /// 优惠券ID
        /// </summary>
        public long CouponId { get; set; }
        public string ExpDateTime { get; set; }
    }

    /// <summary>
    /// Base for selectable gift activities. RechargeAmount is the display text and
    /// RechargeAmountValue is the number.
    /// </summary>
    public class RechargeGiftActivityBasic : GARLEZO.Basic.ViewModels.CanSelectedVM
    {
        public string RechargeAmount { get; set; }
        public long RechargeAmountValue { get; set; }

        public ChargeGiftModel ChargeGiftModel { get; set; }
        public string RenderCouponAmount { get; set; }

    }
    /// <summary>
    /// Adds a coupon icon and name for the VIP offer.
    /// </summary>
    public class VipActivity : RechargeGiftActivityBasic
    {
        public string VipCouponIcon { get; set; }
        public string VipCouponName { get; set; }
    }
    public class Double11Activity : RechargeGiftActivityBasic
    {
        public string Render96PackTime { get; set; }
    }
    public class ChongSongActivity : RechargeGiftActivityBasic
    {
    }
    /// <summary>
    /// Holds a list of reward lines.
    /// </summary>
    public class ReworkActivity : RechargeGiftActivityBasic
    {
        public List<ReworkRewardItem> RewardItems { get; set; }
    }
    /// <summary>
    /// One reward line. IsFirst marks the first line of the list.
    /// </summary>
    public class ReworkRewardItem
    {
        public string Text { get; set; }
        public bool IsFirst { get; set; }
    }
}
