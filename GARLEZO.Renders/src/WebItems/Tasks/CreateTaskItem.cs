using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Tasks;
using Newtonsoft.Json;
using System.Net;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 创建任务: posts the task the plugin handed over as JSON; the reply carries the new task's id.
    /// </summary>
    public class CreateTaskItem : ApiBasicItem<CreateTaskResultModel>
    {
        public PluginAddTaskModel SendData { get; set; }

        /// <summary>
        /// The data center the task is to render in; null lets the service choose.
        /// </summary>
        public string TaskDataCenter
        {
            get => GetParamter("datacenter");
            set => SetParamter("datacenter", value);
        }

        public CreateTaskItem()
        {
            Url = "api/v1/quavera/task/create";
            Method = "POST";
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            WriteBody(request, "application/json; charset=utf-8", JsonConvert.SerializeObject(SendData));
        }
    }
}
