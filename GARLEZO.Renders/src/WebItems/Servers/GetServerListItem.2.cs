/*
 * Fetches every data center with its interfaces and servers, tagging the request with the current
 * user's id when one exists.
 */
using System.Collections.Generic;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;

namespace GARLEZO.Renders.WebItems.Servers
{
    class GetServerListItem : ApiBasicItemResultData<List<DataCenterHasIPsModel>>
    {
        public GetServerListItem()
        {
            Url = "api/v1/quavera/serverinfo/datacenter/all";
            // If no application, app or user is available, userId is null and the _u_ parameter is
            // left off.
            var userId = System.Windows.Application.Current?.GetApp()?.CurrentUser?.Id;
            if (userId.HasValue)
            {
                SetParamter("_u_", userId.Value.ToString());
            }

        }
    }
}
