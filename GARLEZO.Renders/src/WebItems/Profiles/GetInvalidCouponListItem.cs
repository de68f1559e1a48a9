/*
 * Pages through invalid coupons using the DataTables-style base, with each row read as
 * MyCouponResultModel.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取我的代金券失效列表 子接口项
    /// </summary>
    public class GetInvalidCouponListItem : DataTablesWebApiBasic<MyCouponResultModel> 
    {
        public GetInvalidCouponListItem() : base () {
            Url = "api/v1/pay/coupon/my/datatables/invalid";
        }
    }
}
