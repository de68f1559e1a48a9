/*
 * Force-stop request to the same endpoint as DoStopTaskItem, sent as a JSON body typed IdModel.
 * TaskId meets ITaskIdItem and is a plain property.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 暂停任务
    /// </summary>
    public class DoStopTaskItem_Ali : ApiBasicItemJson<IdModel>, ITaskIdItem
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public long TaskId { get; set; }
       
        public DoStopTaskItem_Ali() : base()
        {
            Url = "/api/v1/quavera/task/forcestop";
        }
    }
}
