/*
 * Asks the task file-size endpoint about a path for a sub-user. It sends SubUserDownloadSizeModel
 * as the JSON body, reads back a nullable long, and waits up to 30 seconds.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using System.Collections.Generic;
using System.Threading;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class CheckDownloadSizeItem : ApiBasicItemJson<long?, SubUserDownloadSizeModel>, ICanServerItem
    {
        public int ZeroCount { get; set; } = 0;

        public int Server { get; set; } = 0;
        public CheckDownloadSizeItem() : base()
        {
            Url = "api/v1/quavera/task/filesize";
            RequestTimeout = 30 * 1000;
        }

        protected override void PreStart()
        {
            base.PreStart();
            // When ZeroCount is positive, each start blocks the calling thread for five seconds
            // before the request goes out. ZeroCount is never changed in this class.
            if (ZeroCount > 0)
            {
                Thread.Sleep(5000);
            }
        }

        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            // Adds the requested path to the request log record so that an entry can be tied to a
            // file.
            loglist.Add("path:" + SendData.FilePath);
        }

        protected override void BuildWebException(List<object> list)
        {
            base.BuildWebException(list);
            // Adds the same path to the exception details.
            list.Add(SendData.FilePath);
        }
    }

    public class SubUserDownloadSizeModel
    {
        public long SubUserID { get; set; }
        public string FilePath { get; set; }
    }
}
