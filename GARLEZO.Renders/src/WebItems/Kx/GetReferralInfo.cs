/*
 * Defines a DataTables request item for the user's referee list, with each row read into
 * RefereeModel.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Kx
{
    public class GetRefereeListItem : DataTablesWebApiBasic<RefereeModel>
    {
        public GetRefereeListItem()
        {
            Url = "api/v1/aaa/user/referee/datatables";
        }
    }

    public class RefereeModel
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public long RegisterTime { get; set; }
        public long ReferrerGiftPeriodCharge { get; set; }
        public long ReferrerGiftAmount { get; set; }
        public long refereetotaldouble11days { get; set; }
    }
}
