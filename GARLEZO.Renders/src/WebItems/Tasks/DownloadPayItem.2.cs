/*
 * Sends a DownloadPayModel, which carries only a task id, as the JSON body to the task
 * download-pay endpoint.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Services.Tasks.Changed;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class DownloadPayItem : ApiBasicItemJson<DownloadPayModel>
    {
        public DownloadPayItem() : base()
        {
            Url = "api/v1/quavera/task/downloadpay";
        }
    }

    public class DownloadPayModel
    {
        public long TaskId { get; set; }
    }
}
