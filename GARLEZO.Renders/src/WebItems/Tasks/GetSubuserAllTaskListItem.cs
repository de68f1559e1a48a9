/*
 * Fetches a DataTables page of sub-account tasks by POST, carrying Year and Month for the query
 * and switching history mode through SetHistoryEx.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using System;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetSubuserAllTaskListItem : DataTablesWebApiBasic<RenderTaskModel>, IGetTaskListItem, IPageListItem
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public GetSubuserAllTaskListItem()
        {
            Url = "/api/v1/quavera/task/datatables/subaccount";
            Method = "POST";
            TimeSpan now = DateTime.Now.TimeOfDay;
            // Hours above 15 and below 21 cover 16:00 through 20:59 local time, checked once when
            // the item is built. Built at 17:30, it gets a timeout of 30000; built at 21:00, it
            // keeps the base default.
            if (now.Hours > 15 && now.Hours < 21)
            {
                RequestTimeout = 30000;
            }
        }

        public void SetHistory(bool his)
        {
            this.SetHistoryEx(his);
        }
    }
}
