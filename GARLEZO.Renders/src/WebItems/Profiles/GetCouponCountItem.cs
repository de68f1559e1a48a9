/*
 * Requests the caller's coupon counts into CouponCountModel, with DataCenter set to -1 as in the
 * other coupon queries.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取可用代金券数量
    /// </summary>
    public class GetCouponCountItem : ApiBasicItemResultData<CouponCountModel>
    {
        public GetCouponCountItem() : base()
        {
            Url = "api/v1/pay/coupon/my/count";

            DataCenter = -1;
        }
    }

    /// <summary>
    /// Each count starts at 0, so a key missing from the response reads as zero.
    /// </summary>
    public class CouponCountModel
    {
        /// <summary>
        /// 可激活渲染券数量
        /// </summary>
        public int RenderCouponActiveCount { get; set; } = 0;
        /// <summary>
        /// 可使用的渲染券数量
        /// </summary>
        public int RenderCouponValidCount { get; set; } = 0;

        /// <summary>
        /// 可使用的其他券数量
        /// </summary>
        public int OtherCouponValidCount { get; set; } = 0;
    }
}
