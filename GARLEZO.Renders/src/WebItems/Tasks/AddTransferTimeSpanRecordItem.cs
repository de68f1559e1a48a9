/*
 * Sends the timing record of one finished transfer as JSON to the transfer-record endpoint, and
 * defines the model it sends; both the zip download and the upload task build one after a transfer
 * of at least 1000 ms.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    class AddTransferTimeSpanRecordItem : ApiBasicItemJson<TransferTimeSpanRecordModel>
    {
        public AddTransferTimeSpanRecordItem()
        {
            Url = "api/v1/quavera/task/transfer/record/add";
            IsGnoreWebException = true;
            Errored += (s, e) =>
            {

            };
        }

    }
    class TransferTimeSpanRecordModel
    {
        public string group { get; set; }
        public int status { get; set; }
        public string isp { get; set; }
        public long size { get; set; }
        public string taskids { get; set; }
        public int totaltime { get; set; }
        public int datacenter { get; set; }

        public string linktype { get; set; }

        /// <summary>
        /// Defaults to 1, which the upload task keeps; the zip download sets 3.
        /// </summary>
        public int method { get; set; } = 1;
    }
}
