/*
 * Posts a list of data center ids and reads back those data centers with their interfaces,
 * database status and servers. Results are recorded, and the log also carries the ids sent and the
 * raw reply.
 */
using System.Collections.Generic;
using System.Linq;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;

namespace GARLEZO.Renders.WebItems.Servers
{
    class GetServerListFromDcListItem : ApiBasicItemJson<List<DataCenterHasIPsModel>, List<int>>
    {
        public GetServerListFromDcListItem()
        {
            RecordResult = true;
            Url = "api/v1/quavera/serverinfo/datacenter/simple";
            // The null-conditional chain gives null when there is no application, app or signed-in
            // user, and then no _u_ parameter is added.
            var userId = System.Windows.Application.Current?.GetApp()?.CurrentUser?.Id;
            if (userId.HasValue)
            {
                SetParamter("_u_", userId.Value.ToString());
            }
        }


        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);

            // These are appended after the base entries: the requested ids joined by commas, then
            // the raw response body.
            loglist.Add("dcs:" + string.Join(",", SendData));
            loglist.Add("raw:" + ResultBodyText);
        }
    }
}
