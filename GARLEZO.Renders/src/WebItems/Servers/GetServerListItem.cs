/*
 * Fetches the full data-center list, with interfaces, database status and servers. The current
 * user's id is added as the _u_ parameter when the app has a current user.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Servers
{
    internal class GetServerListItem : ApiBasicItemResultData<List<DataCenterHasIPsModel>>
    {
        public GetServerListItem()
        {
            this.Url = "api/v1/quavera/serverinfo/datacenter/all";
            var userId = Application.Current?.GetApp()?.CurrentUser?.Id;
            if (userId != null)
            {
                SetParamter("_u_", userId.ToString());
            }
        }
    }
}
