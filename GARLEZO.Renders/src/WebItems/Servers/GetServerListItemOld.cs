/*
 * Configures an API item whose result wraps a list of server items, setting only its URL path in
 * the constructor.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Servers
{
    class GetServerListItemOld : ApiBasicItem<ApiResultBasic<List<ServerItem>>>
    {
        public GetServerListItemOld()
        {
            Url = "api/v1/quavera/serverinfo/";
        }
    }
}
