/*
 * Sends a list of sub-account id and priority pairs as one JSON array to the priority set
 * endpoint.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;
    using System.Collections.Generic;

    public class SetSubuserPriorityItem : ApiBasicItemJson<List<SetSubuserPriorityModel>>
    {
        public SetSubuserPriorityItem()
        {
            this.Url = "api/v1/aaa/subaccount/task/priority/set";
        }
    }
}
