/*
 * Fetches usable VIP coupons as a list of MyCouponResultModel, with DataCenter set to -1 like the
 * other coupon queries.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取当前矿工可使用的VIP券
    /// </summary>
    public class GetMyCanUsedVipCouponListItem : ApiBasicItemResultData<List<MyCouponResultModel>>
    {
        public GetMyCanUsedVipCouponListItem():base() {
            Url = "/api/v1/pay/coupon/vip/my/get";

            DataCenter = -1;
        }
    }
}
