/*
 * Fetches the caller's coupons as a list of MyCouponResultModel, with DataCenter set to -1 as in
 * the sibling coupon queries.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Servers;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取我的代金券列表项
    /// </summary>
    public class GetMyCouponListItem : ApiBasicItemResultData<List<MyCouponResultModel>>
    {
        public GetMyCouponListItem() : base()
        {
            Url = "api/v1/pay/coupon/my/get";

            DataCenter = -1;
        }
    }
}
