/*
 * Posts a task's result-delivery settings to the email endpoint: the id inherited from IdModel,
 * plus the format, address, auto-download flag and send type.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class RenderResultSavedItem : ApiBasicItemJson<RenderResultSavedModel>
    {
        public RenderResultSavedItem()
        {
            Url = "api/v1/quavera/task/email";
        }
    }
    public class RenderResultSavedModel: IdModel
    {
        public string Format { get; set; }
        public string EMail { get; set; }
        public bool AutoDownload { get; set; }
        public string SendType { get; set; }
    }
}
