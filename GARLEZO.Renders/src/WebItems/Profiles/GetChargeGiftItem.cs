using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取充值赠送活动项
    /// </summary>
    public class GetChargeGiftItem : ApiBasicItemResultData<List<ChargeGiftModel>>
    {
        /// <summary>
        /// Lists the charge-gift offers.
        /// </summary>
        public GetChargeGiftItem() : base()
        {
            Url = "api/v1/pay/charge/gift/get";
        }
    }

    /// <summary>
    /// 充值赠送活动实体
    /// </summary>
    public class ChargeGiftModel : IdModel
    {
        /// <summary>
        /// Name, AppType, Amount, Times and Type use the default mapping. recharge_day_only is
        /// bound by its own name.
        /// </summary>
        public string Name { get; set; }
        public int AppType { get; set; }
        public int Amount { get; set; }
        public int Times { get; set; }
        public int Type { get; set; }
        public bool recharge_day_only { get; set; }
        public List<GiftModel> Rewards { get; set; }

        /// <summary>
        /// Start and end of the offer in server seconds; 0 leaves the client's own bounds.
        /// </summary>
        public long StartTime { get; set; }
        public long EndTime { get; set; }
    }


    public class GiftModel
    {

        /// <summary>
        /// Only CouponName and Type are renamed. coupon_id binds by its own name, and the rest use
        /// the default names.
        /// </summary>
        public int coupon_id { get; set; }

        [Newtonsoft.Json.JsonProperty("coupon_name")]
        public string CouponName { get; set; }
        public int Amount { get; set; }
        public int VipLevel { get; set; }
        public int VipDays { get; set; }
        public int AppType { get; set; }

        [Newtonsoft.Json.JsonProperty("coupon_type")]
        public int Type { get; set; }

        /// <summary>
        /// Name of the reward as the offer lists it.
        /// </summary>
        public string DisplayName { get; set; }
    }

}
