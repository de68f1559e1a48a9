/*
 * Loads a JSON list of upload waiting windows and answers which block and write intervals apply at
 * the current local time. Each completed fetch replaces a static list shared by all instances. The
 * static getters scan that list on every call, and both return 0 until a fetch has stored data or
 * when no window matches.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetUploadAwaitItem : ApiBasicItemResultData<List<UploadAwaitModel>>
    {
        /// <summary>
        /// Shared across all instances; null before the first completion or after a reply without
        /// data.
        /// </summary>
        static List<UploadAwaitModel> UploadAwaitList = null;
        public static int GetBlockInterval()
        {
            var awaitmodel = GetUploadAwait();
            if (awaitmodel == null)
            {
                return 0;
            }
            return awaitmodel.BlockInterval;
        }
        public static int GetWriteInterval()
        {
            var awaitmodel = GetUploadAwait();
            if (awaitmodel == null)
            {
                return 0;
            }
            return awaitmodel.WriteInterval;
        }

        /// <summary>
        /// Returns the first entry, in list order, that matches today and the current time, so an
        /// earlier entry wins over an overlapping later one.
        /// </summary>
        private static UploadAwaitModel GetUploadAwait()
        {
            if(UploadAwaitList == null)
            {
                return null;
            }
            DateTime now = DateTime.Now;
            // Encodes the clock as HHMM to compare with TBegin and TEnd; for example, 09:05 gives
            // 905.
            int nowvalue = now.Hour * 100 + now.Minute;
            foreach ( var upmodel in UploadAwaitList)
            {
                // A null Weeks list matches every day.
                if (upmodel.Weeks != null && !upmodel.Weeks.Contains(now.DayOfWeek))
                {
                    continue;
                }
                // Both bounds at zero means the entry applies all day.
                if (upmodel.TBegin == 0 && upmodel.TEnd == 0)
                {
                    return upmodel;
                }
                // Begin after end wraps past midnight. With TBegin 2200 and TEnd 600, the values
                // 2330 and 500 match, 1200 is skipped, and 600 and 2200 themselves match.
                if (upmodel.TBegin > upmodel.TEnd)
                {
                    if (nowvalue > upmodel.TEnd && nowvalue < upmodel.TBegin)
                    {
                        continue;
                    }
                    return upmodel;
                }

                // A normal window is inclusive at both ends, so 900 to 1800 matches both 900 and
                // 1800.
                if (nowvalue <= upmodel.TEnd && nowvalue >= upmodel.TBegin)
                {
                    return upmodel;
                }
            }
            return null;
        }

        public GetUploadAwaitItem()
        {
            IsGnore404 = true;
            IsGnoreWebException = true;
            Url = "/upload_await_list.json";
            Complated += GetUploadAwaitItem_Complated;
        }

        private void GetUploadAwaitItem_Complated(object sender, ApiEventArgs<ApiResultBasic<List<UploadAwaitModel>>> e)
        {
            // A null Data clears the list, which sets both intervals back to 0.
            UploadAwaitList = e.ResultData.Data;
        }
    }
}
