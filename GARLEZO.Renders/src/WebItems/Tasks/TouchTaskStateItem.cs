/*
 * Queries the same task get endpoint as GetSimpleTaskListItem with a list of task ids, but reads
 * back only each task's id and status. Id is an int here, while the request ids are long.
 */
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 触发远程桌面上的任务状态(因为有些任务是服务器在于获取成功后，等待执行时状态被改到了排队状态)
    /// </summary>
    public class TouchTaskStateItem : ApiBasicItemJson<List<TouchTaskStateModel>, List<long>>
    {
        public TouchTaskStateItem()
        {
            Url = "api/v1/quavera/task/get";
        }
    }
    public class TouchTaskStateModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
