/*
 * Pairs a request whose result is a list of SubuserModel with that model; its coupon and render
 * flags bind to snake_case JSON names, and zip permission is worked out from the Permission text
 * instead of a field.
 */
using System.Collections.Generic;
using System.Linq;
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Kx
{
    /// <summary>
    /// Fetches the sub-accounts of the current affiliate account.
    /// </summary>
    public class GetSubuserListItem : ApiBasicItemResultData<List<SubuserModel>>
    {
        public GetSubuserListItem()
        {
            Url = "api/v1/aaa/affiliateaccount/getsubuserinfo";
        }
    }

    public class SubuserModel
    {
        public long UserId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public int TaskPriority { get; set; }
        public long PictureQuota { get; set; }
        public long VideoQuota { get; set; }
        public long BalancePicture { get; set; }
        public long BalanceVideo { get; set; }
        public string Permission { get; set; }
        /// <summary>
        /// These names match the ones AddSubuserModel and UpdateSubuserInfosModel send, so flags
        /// written there read back here as booleans.
        /// </summary>
        [JsonProperty("use_coupon")]
        public bool UseCoupon { get; set; }
        [JsonProperty("use_free_coupon")]
        public bool UseFree { get; set; }
        [JsonProperty("use_render96_time")]
        public bool UseRender96Time { get; set; }
        /// <summary>
        /// Downloading zips is allowed unless Permission contains DisabledDownloadZip; a null
        /// Permission allows it.
        /// </summary>
        public bool CanDownloadZip { get => this.Permission == null || !this.Permission.Contains("DisabledDownloadZip"); }
        /// <summary>
        /// Status is read as a plain int, the same type ModifySubuserModel sends.
        /// </summary>
        public int Status { get; set; }
    }
}
