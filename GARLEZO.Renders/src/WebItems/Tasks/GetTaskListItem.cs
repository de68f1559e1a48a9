/*
 * Fetches a DataTables page of the user's tasks and logs every completion, carrying Year, Month
 * and Times for the caller and switching history mode through SetHistoryEx.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Linq;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetTaskListItem : DataTablesWebApiBasic<RenderTaskModel>, IGetTaskListItem, IPageListItem
    {
        public int Year { get; set; }
        public int Month { get; set; }
        //主要用来区分是远程桌面（0）还是分享（1）
        public int Times { get; set; }

        public GetTaskListItem()
        {
            Url = "api/v1/quavera/task/datatables";
            // Subscribing in the constructor means every completed request of this instance is
            // logged.
            Complated += GetTaskListItem_Complated;
        }

        private void GetTaskListItem_Complated(object sender, ApiEventArgs<DataTablesResult<System.Collections.Generic.List<RenderTaskModel>>> e)
        {
            // When the page has no data list, the raw response text is logged so the unparsed
            // reply can be inspected; otherwise only the row count is logged.
            if (e.ResultData.Data == null)
            {
                Logger.Info.LogFastV("tasklist complate: ", Url, e.RawData);
                return;
            }
            Logger.Info.LogFastV("tasklist complate: ", Url, e.ResultData.Data?.Count);
        }

        public void SetHistory(bool his)
        {
            this.SetHistoryEx(his);
        }
    }
}
