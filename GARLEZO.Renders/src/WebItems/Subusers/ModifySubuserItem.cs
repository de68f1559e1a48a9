/*
 * Request item and model for updating an existing sub-user's details.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders;
using GARLEZO.Renders.Services;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Subusers
{
    public class ModifySubuserItem : ApiBasicItemJson<ModifySubuserModel>
    {
        public ModifySubuserItem()
        {
            Url = "/api/v1/aaa/affiliateaccount/updatesubuserinfo";
        }
    }

    /// <summary>
    /// Inherits AddSubuserModel's null omission; Status and SubAccountID are non-nullable and carry
    /// no Ignore, so they are always sent.
    /// </summary>
    public class ModifySubuserModel : AddSubuserModel
    {
        public int Status { get; set; }
        public long SubAccountID { get; set; }
    }


}
