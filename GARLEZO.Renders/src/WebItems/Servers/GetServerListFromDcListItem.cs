/*
 * Posts a list of integers, logged as dcs, and reads back a list of data centers with their
 * interfaces, database status and servers. The current user's id is added as the _u_ parameter
 * when the app has a current user.
 */
using SolreRa.Shared;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GARLEZO.Renders.WebItems.Servers
{
    internal class GetServerListFromDcListItem : ApiBasicItemJson<List<DataCenterHasIPsModel>, List<int>>
    {
        public GetServerListFromDcListItem()
        {
            RecordResult = true;
            this.Url = "api/v1/quavera/serverinfo/datacenter/simple";
            var userId = Application.Current?.GetApp()?.CurrentUser?.Id;
            if (userId != null)
            {
                SetParamter("_u_", userId.ToString());
            }
        }
        /// <summary>
        /// The base log entries are extended with the sent integers joined by commas and the raw
        /// response body.
        /// </summary>
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            loglist.Add($"dcs:{string.Join(",", SendData)}");
            loglist.Add($"raw:{ResultBodyText}");
        }
    }
}
