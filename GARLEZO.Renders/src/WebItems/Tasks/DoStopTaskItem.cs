/*
 * Force-stop request whose Id and JobId are kept in the request parameters under the keys id and
 * jobid. TaskId, which ITaskIdItem requires, is a plain property.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 暂停任务
    /// </summary>
    public class DoStopTaskItem : ApiBasicItemSimple, ITaskIdItem
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public long TaskId { get; set; }
        /// <summary>
        /// 动态ID
        /// </summary>
        public string Id
        {
            get => GetParamter("id");
            set => SetParamter("id", value);
        }

        public string JobId {
            get => GetParamter("jobid");
            set => SetParamter("jobid", value);
        }
        public DoStopTaskItem() : base()
        {
            // Same path as DoStopTaskItem_Ali, which sends a JSON body instead of parameters.
            Url = "/api/v1/quavera/task/forcestop";
        }
    }
}
