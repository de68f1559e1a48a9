/*
 * Fetches coupons the current order is using as MyCouponResultModel, with DataCenter set to -1.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取当前订单使用的代金券列表
    /// </summary>
    public class GetUsedCouponListItem : ApiBasicItemResultData<List<MyCouponResultModel>>
    {
        public GetUsedCouponListItem():base()
        {
            Url = "api/v1/pay/coupon/my/using";

            DataCenter = -1;
        }
    }
}
