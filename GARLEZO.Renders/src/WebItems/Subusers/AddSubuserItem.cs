/*
 * Request item and body model for creating a sub-user under an affiliate account at the
 * add-sub-user path.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders;
using GARLEZO.Renders.Services;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class AddSubuserItem : ApiBasicItemJson<AddSubuserModel>
    {
        public AddSubuserItem()
        {
            Url = "api/v1/aaa/affiliateaccount/addsubuser";
        }
    }

    /// <summary>
    /// Fields marked NullValueHandling.Ignore are left out of the JSON when null, so a caller sends
    /// only what it sets, and ModifySubuserModel inherits this; UseCoupon has no Ignore and is a
    /// plain bool, so it is always sent as use_coupon, false unless set.
    /// </summary>
    public class AddSubuserModel
    {

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        /// <summary>
        /// 图片额度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? PictureQuota { get; set; }

        /// <summary>
        /// 视频额度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? VideoQuota { get; set; }

        /// <summary>
        /// 短信验证码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SMSCode { get; set; }


        /// <summary>
        /// 是否使用优惠券
        /// </summary>
        [JsonProperty(PropertyName = "use_coupon")]
        public bool UseCoupon { get; set; }
    }


}
