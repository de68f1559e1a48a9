/*
 * Defines the advert request item, the advert model it returns as a list, and a comparer that
 * orders adverts by Sort. The request is not started while the session is locked or logged off.
 */
using System.Collections.Generic;

using GARLEZO.Basic.Services.WebApis;
using Microsoft.Win32;
using GARLEZO.Basic.Services.WebSockets;
using Conditions.Model.Shared;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class GetAdvertItem : ApiBasicItemResultData<List<AdvertModel>>
    {
        public GetAdvertItem()
        {
            Url = "/api/v1/ad/get";
        }

        /// <summary>
        /// When the last session switch was a lock or a logoff, this returns before base.Start, so
        /// no advert request is made.
        /// </summary>
        public override void Start()
        {
            if (ControllerBasic.SessionSwitchReason == SessionSwitchReason.SessionLock ||
                ControllerBasic.SessionSwitchReason == SessionSwitchReason.SessionLogoff)
            {
                return;
            }
            base.Start();
        }
    }

    public class AdvertModel
    {
        public long Id { get; set; }
        public int AppType { get; set; }
        public int Type { get; set; }
        public ShowPosition ShowPosition { get; set; }
        public long ShowTimeSpan { get; set; }
        public int MaxShowTime { get; set; }
        public int MinShowTimeSpan { get; set; }
        public bool? CanClose { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string NavigateUrl { get; set; }
        public string TargetUrl { get; set; }
        public bool Enable { get; set; }
        public long ShowDelayTime { get; set; }
        public ConditionModel ConditionModel { get; set; }
        public int Sort { get; set; }
    }

    /// <summary>
    /// Orders adverts by ascending Sort. For example, Sort 1 comes before Sort 5, and equal values
    /// compare as 0.
    /// </summary>
    public class AdvertModelCom : IComparer<AdvertModel>
    {
        public int Compare(AdvertModel x, AdvertModel y)
        {
            return x.Sort.CompareTo(y.Sort);
        }

        /// <summary>
        /// Shared instance, so callers sorting lists need not allocate a comparer.
        /// </summary>
        public static AdvertModelCom Current { get; set; } = new AdvertModelCom();
    }
}
