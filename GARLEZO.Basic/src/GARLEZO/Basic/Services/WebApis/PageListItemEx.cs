using System;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// History paging of the table calls: pages of an earlier month ask for the history records.
    /// </summary>
    public static class PageListItemEx
    {
        /// <summary>
        /// Asks for the history records (query parameter history=1) or the current ones.
        /// </summary>
        public static void SetHistoryEx(this IPageListItem item, bool his)
        {
            if (item is ApiBasic api)
            {
                api.QueryParamters["history"] = his ? "1" : "0";
            }
        }

        /// <summary>
        /// History when Year and Month name a month before the current one.
        /// </summary>
        public static void AutoHistory(this IPageListItem item)
        {
            var now = DateTime.Now;
            bool his = item.Year > 0 && item.Month > 0 && (item.Year < now.Year || (item.Year == now.Year && item.Month < now.Month));
            item.SetHistory(his);
        }
    }
}
