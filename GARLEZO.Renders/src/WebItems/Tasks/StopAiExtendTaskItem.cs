/*
 * Stops a task's AI extend job by posting the task's id wrapped in IdModel.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class StopAiExtendTaskItem : ApiBasicItemJson<IdModel>
    {
        public StopAiExtendTaskItem()
        {
            Url = "api/v1/quavera/task/ai/extend/stop";
        }
    }
}
