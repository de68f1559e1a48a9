/*
 * Requests a save of a task's render output by posting a HandleJobIdModel body. The item itself
 * keeps task details beside the body: the task id required by ITaskIdItem, a display id, a server
 * number, a name and an output directory.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class TempSaveImageItem : ApiBasicItemJson<HandleJobIdModel>, ITaskIdItem
    {
        /// <summary>
        /// 服务器的路径[这里是UNC路径]
        /// </summary>
        public string SavePath { get; set; }
        public long TaskId {  get; set; }
        public string ShowId { get; set; }
        public int Server { get; set; }
        public string TaskName { get; set; }
        public string RenderOutputDir { get; set; }

        public TempSaveImageItem()
        {
            Url = "api/v1/quavera/task/render/save";
        }
    }
}
