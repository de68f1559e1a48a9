/*
 * Throttles refreshes per list and refresh type. InitRefreshTimeBlock registers a minimum interval
 * for each type and a loading-hide callback for the list, and CanRefresh later decides whether a
 * refresh may run. Both share static maps keyed by list name joined to type, so Init must run
 * first; types never registered are never throttled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARLEZO.Basic.Services.Extends
{
    public static class ListViewRefreshEx
    {
        /// <summary>
        /// Keys are list + type with no separator, so list "ab" with type "c" and list "a" with
        /// type "bc" share one entry.
        /// </summary>
        private static readonly Dictionary<string, RefreshModel> RefreshType2TimeBlockMap = new Dictionary<string, RefreshModel>();
        private static readonly Dictionary<string, Action> HideLoadingMap = new Dictionary<string, Action>();
        private static readonly Random WaitRandom = new Random();

        private class RefreshModel
        {
            public TimeSpan TimeBlock { get; set; }
            public DateTime LastRefreshTime { get; set; }
        }

        public static void InitRefreshTimeBlock(Dictionary<string, TimeSpan> map, Action hideLoading, string list = "")
        {
            if (map == null)
            {
                return;
            }
            HideLoadingMap[list] = hideLoading;
            foreach (KeyValuePair<string, TimeSpan> pair in map)
            {
                // Re-initialising resets LastRefreshTime to MinValue, so the next CanRefresh for
                // each type passes.
                RefreshType2TimeBlockMap[list + pair.Key] = new RefreshModel
                {
                    LastRefreshTime = DateTime.MinValue,
                    TimeBlock = pair.Value
                };
            }
        }

        public static async Task<bool> CanRefresh(bool mustRefresh, string type, string list = "")
        {
            //请求不是操作类型 则需要先判断上次刷新的时间是否小于目标时间
            //操作类型需要马上显示 则需要沿用之前的刷新处理 后续进行刷新 将不检查时间
            if (RefreshType2TimeBlockMap.ContainsKey(list + type))
            {
                RefreshModel refreshRecord = RefreshType2TimeBlockMap[list + type];
                // Example: TimeBlock 5 s, last refresh 3 s ago, mustRefresh false: 3 <= 5, so the
                // call is refused. mustRefresh skips the check but still stamps the time below.
                if (!mustRefresh && DateTime.Now - refreshRecord.LastRefreshTime <= refreshRecord.TimeBlock)
                {
                    // A refused call waits 200 to 499 ms, then hides the list's loading indicator
                    // before returning false.
                    await Task.Delay(WaitRandom.Next(200, 500));
                    if (HideLoadingMap.ContainsKey(list))
                    {
                        HideLoadingMap[list]?.Invoke();
                    }
                    return false;
                }
                refreshRecord.LastRefreshTime = DateTime.Now;
            }
            return true;
        }
    }
}
