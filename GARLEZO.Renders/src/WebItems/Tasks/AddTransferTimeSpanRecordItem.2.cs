/*
 * Defines an API call that posts one transfer timing record, and the JSON model it sends. The
 * record holds a status, a line category, a size, comma-joined task ids, total seconds, a data
 * center and a method code. Web exceptions are set to be ignored, and errors go to an empty
 * handler.
 */
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Runtime.CompilerServices;

namespace GARLEZO.Renders.WebItems.Tasks
{
    internal class AddTransferTimeSpanRecordItem : ApiBasicItemJson<TransferTimeSpanRecordModel>
    {
        public AddTransferTimeSpanRecordItem()
        {
            Url = "api/v1/quavera/task/transfer/record/add";
            IsGnoreWebException = true;
            // The handler subscribes to errors without acting on them, so nothing reacts when a
            // record fails to post.
            Errored += (System.Object sender, ApiEventArgs<ApiResultBasic> e) =>
            {
            };
        }

       

    }

    internal class TransferTimeSpanRecordModel
    {
        public string group { get; set; }

        public int status { get; set; }

        public string isp { get; set; }

        public long size { get; set; }

        public string taskids { get; set; }

        public int totaltime { get; set; }

        public int datacenter { get; set; }

        /// <summary>
        /// Defaults to 1; DownloadZip.OnTransferCompleted sets 3.
        /// </summary>
        public int method { get; set; } = 1;
    }
}
