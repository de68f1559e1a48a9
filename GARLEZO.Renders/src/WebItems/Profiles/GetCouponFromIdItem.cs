/*
 * Posts a list of coupon ids as JSON to claim those coupons, reads the reply as objects, and
 * ignores web exceptions.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 根据代金券id列表向我的代金券列表领取代金券接口
    /// </summary>
    public class GetCouponFromIdItem : ApiBasicItemJson<List<object>, List<int>>
    {
        public GetCouponFromIdItem():base () {
            IsGnoreWebException = true;
            Url = "api/v1/pay/coupon/all/request";
        }
    }
}
