/*
 * Fetches the claimable coupon list as CanCouponResultModel entries, setting DataCenter to -1 as
 * the other coupon list queries here do.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Servers;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取可领代金券 子接口项
    /// 所有区域的账户信息均可获得
    /// </summary>
    public class GetCanCouponListItem : ApiBasicItemResultData<List<CanCouponResultModel>>
    {
        public GetCanCouponListItem() : base()
        {
            Url = "api/v1/pay/coupon/all/get";

            DataCenter = -1;
        }
    }
}
