/*
 * Reuses GetPayListItem unchanged except for its URL, so the pay-record list is fetched for
 * sub-accounts instead.
 */
using GARLEZO.Renders.Services;
using GARLEZO.Renders.WebItems.Profiles;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class GetSubuserRechargeListItem : GetPayListItem
    {
        public GetSubuserRechargeListItem()
        {
            Url = "/api/v1/pay/payrecord/datatables/subaccount";
        }
    }
}
