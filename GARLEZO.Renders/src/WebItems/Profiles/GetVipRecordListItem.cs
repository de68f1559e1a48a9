/*
 * Loads VIP payment records through the same table-paging base, with rows typed as VipRecordModel.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;

    public class GetVipRecordListItem : DataTablesWebApiBasic<VipRecordModel>
    {
        public GetVipRecordListItem()
        {
            this.Url = "api/v1/pay/payrecord/vip/datatables";
        }
    }
}
