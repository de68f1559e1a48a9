/*
 * Body used by the sub-account balance add and subtract request items, with picture and video
 * amounts and a note.
 */
using Newtonsoft.Json;
using System;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class MoneyHandleModel
    {
        public long SubAccountID { get; set; }
        public long BalancePicture { get; set; }
        public long BalanceVideo { get; set; }
        public String Note { get; set; }


    }
}
