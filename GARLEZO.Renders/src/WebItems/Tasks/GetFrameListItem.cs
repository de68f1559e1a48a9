/*
 * Requests a task's rendered-frame list through DataTablesWebApiBasic, with rows typed
 * FrameListModel. TaskId, Owner and FrameFileCount are plain properties, not request parameters.
 */
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetFrameListItem : DataTablesWebApiBasic<FrameListModel>, ITaskIdItem
    {
        /// <summary>
        /// 数量
        /// </summary>
        public int FrameFileCount { get; set; }
        /// <summary>
        /// 任务ID
        /// </summary>
        public long TaskId { get; set; }
        /// <summary>
        /// 任务发起人
        /// </summary>
        public long Owner { get; set; }

        public GetFrameListItem() : base()
        {
            Url = "api/v1/quavera/task/renderframe/datatables";
        }
    }
}
