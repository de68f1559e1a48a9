/*
 * Reuses all of GetPayListItem, including IPageListItem, and only switches the Url to subaccount
 * payment records.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Profiles;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 获取子账户支付记录的子接口
    /// </summary>
    public class GetSubuserRechargeListItem : GetPayListItem
    {
        public GetSubuserRechargeListItem():base() {
            Url = "/api/v1/pay/payrecord/datatables/subaccount";
        }

    }

}
