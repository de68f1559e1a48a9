/*
 * Delete-task request. Id is stored in the request parameters under the key id; ShowId and JobId
 * are plain properties, not parameters.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 删除任务
    /// </summary>
    public class DelTaskItem : ApiBasicItemSimple
    {
        /// <summary>
        /// 静态ID
        /// </summary>
        public string ShowId { get; set; }
        /// <summary>
        /// 动态ID
        /// </summary>
        public string Id
        {
            get => GetParamter("id");
            set => SetParamter("id", value);
        }
        public string JobId { get; set; }
        public DelTaskItem() : base()
        {
            Url = "/api/v1/quavera/task/delete";
        }
    }
}
