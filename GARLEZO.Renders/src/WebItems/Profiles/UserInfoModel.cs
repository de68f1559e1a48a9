/*
 * Profile of the signed-in user as parsed from the user self call, plus helpers that read the
 * Properties string map and the application's client type. GetPropKeyStatus and SetPropKeyStatus
 * treat the string "1" as on. CanDownloadZip instead looks for a substring in the permission
 * entry. CanHighSpeedMode reads either the video or the picture level fields depending on the
 * client type. CompanyMainBalanceInfoModel holds the balance figures reachable through Parent.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Renders.Services.Extends;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Windows;

    public class UserInfoModel
    {
        public long ParentId { get; set; }

        /// <summary>
        /// Each level2 group holds a level, a type code, and begin and end times as raw longs.
        /// CanHighSpeedMode reads only the level and the type.
        /// </summary>
        public int picturelevel2 { get; set; }

        public int picturelevel2type { get; set; }

        public long picturelevel2endtime { get; set; }

        public long picturelevel2begintime { get; set; }

        public int videolevel2 { get; set; }

        public int videolevel2type { get; set; }

        public long videolevel2endtime { get; set; }

        public long videolevel2begintime { get; set; }



        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        /// <summary>
        /// These lower-case properties carry no JsonProperty, so they map by their own names.
        /// </summary>
        public long balance { get; set; }

        public long balancepicture { get; set; }

        public long balancevideo { get; set; }

        public string RegisterCode { get; set; }

        [JsonProperty(PropertyName = "registertime")]
        public long RegisterTime { get; set; }

        [JsonProperty(PropertyName = "lastlogintime")]
        public long LastLoginTime { get; set; }

        public int picturelevel { get; set; }

        public int videolevel { get; set; }

        public long Id { get; set; }

        public string Weixin { get; set; }

        public string Company { get; set; }

        public string Industry { get; set; }

        public string Position { get; set; }

        public string FullName { get; set; }

        public List<string> SoftwaresUsed { get; set; }

        public UserType Type { get; set; }

        public int Model1Count { get; set; }

        public long TaskDay { get; set; }

        /// <summary>
        /// Read from the key bonuspoints, which differs from the property name.
        /// </summary>
        [JsonProperty("bonuspoints")]
        public long bonus_points { get; set; }

        public long PictureQuota { get; set; }

        public long VideoQuota { get; set; }

        public long agencyuserbalance { get; set; }

        public string agencyuserlevel { get; set; }

        public long ReferrerGiftPeriodCharge { get; set; }

        public long RefereeGiftAmount { get; set; }

        public long ReferrerGiftAmount { get; set; }

        public long RefereeGiftTotalAmount { get; set; }

        public int RefereeTotalCount { get; set; }

        public long VipDiscountGross { get; set; }

        public long FirstCreateTaskTime { get; set; }

        public long firstpaytime { get; set; }

        public long lastpaytime { get; set; }

        public bool VpsEnabled { get; set; }

        public int VpsMachines { get; set; }

        public int VpsMachineThread { get; set; }

        public long VpsBeginTime { get; set; }

        public long VpsEndTime { get; set; }

        public int callbackstatus { get; set; }

        public int totaltaskcount { get; set; }

        /// <summary>
        /// Company the user belongs to; 0 for none.
        /// </summary>
        public long companyid { get; set; }

        /// <summary>
        /// Seconds left of the "96" fast-render pack, and the pack's total seconds.
        /// </summary>
        public long render96time { get; set; }

        public long render96timetotal { get; set; }

        /// <summary>
        /// Free-form string map. GetUserInfoItem replaces a null map with an empty one when its
        /// call completes.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Defaults to true, and only a permission entry containing DisabledDownloadZip turns it
        /// off. Example: a permission value of "view,DisabledDownloadZip" gives false, while a map
        /// with no permission key gives true.
        /// </summary>
        public bool CanDownloadZip
        {
            get
            {
                if (Properties == null)
                {
                    return true;
                }
                
                if (Properties.TryGetValue("permission", out string stat))
                {
                    return !stat.Contains("DisabledDownloadZip");
                }
                
                return true;
            }
        }

        /// <summary>
        /// Only the exact string "1" counts as on. "true", "0", a missing key or a null map all
        /// give false.
        /// </summary>
        public bool GetPropKeyStatus(string key)
        {
            if (Properties != null && Properties.TryGetValue(key, out string stat) && stat == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the map on first use and writes "1" or "0", so GetPropKeyStatus reads back the
        /// same bool.
        /// </summary>
        public void SetPropKeyStatus(string key, bool value)
        {
            if (Properties == null)
            {
                Properties = new Dictionary<string, string>();
            }
            Properties[key] = value ? "1" : "0";
        }

        /// <summary>
        /// Nothing in this class assigns it.
        /// </summary>
        public CompanyMainBalanceInfoModel Parent { get; set; }

        /// <summary>
        /// The video check runs first. Example: client type 0 with videolevel2 3 and
        /// videolevel2type 2 gives true. With videolevel2 1, only the picture branch remains, and
        /// it requires client type 1, so the result is false.
        /// </summary>
        public bool CanHighSpeedMode
        {
            get
            {
                int clientType = Application.Current.GetApp().GetClientType();
                if (videolevel2 > 1 && clientType == 0)
                {
                    return videolevel2type == 2;
                }
                else if (picturelevel2 > 1 && clientType == 1)
                {
                    return picturelevel2type == 2;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Picture and video balances, each paired with a sufficiency flag. Nothing here computes the
    /// flags.
    /// </summary>
    public class CompanyMainBalanceInfoModel
    {
        public bool BalancePictureSufficient { get; set; }

        public long BalancePicture { get; set; }

        public bool BalanceVideoSufficient { get; set; }

        public long BalanceVideo { get; set; }
    }
}
