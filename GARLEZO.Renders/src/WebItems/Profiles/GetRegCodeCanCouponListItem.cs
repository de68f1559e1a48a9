/*
 * Fetches the coupons claimable with a register code as CanCouponResultModel entries, with
 * DataCenter set to -1.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取注册码可领代金券 子接口项
    /// 所有区域的账户信息均可获得
    /// </summary>
    public class GetRegCodeCanCouponListItem : ApiBasicItemResultData<List<CanCouponResultModel>>
    {
        public GetRegCodeCanCouponListItem()
        {
            Url = "api/v1/pay/registercode/coupon/get";

            DataCenter = -1;
        }
    }
}
