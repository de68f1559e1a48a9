/*
 * Loads the user's valid coupons through the shared table-paging base, with rows typed as
 * MyCouponResultModel.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class GetValidCouponListItem : DataTablesWebApiBasic<MyCouponResultModel>
    {
        public GetValidCouponListItem()
        {
            this.Url = "api/v1/pay/coupon/my/datatables/valid";
        }
    }
}
