/*
 * Fetches one video-repair task from the single-task endpoint into AiExtendTaskModel. TaskId is
 * stored as the request parameter taskid, while AiTaskId is a plain property.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.BigDatas.Requests;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 获取视频修复返回
    /// </summary>
    public class GetAiExtendSimpleListItem : ApiBasicItemResultData< AiExtendTaskModel>
    {
        public string TaskId { get=>GetParamter("taskid");set=>SetParamter("taskid",value); }
        /// <summary>
        /// 任务ID
        /// </summary>
        public long AiTaskId { get; set; }

        public GetAiExtendSimpleListItem() : base()
        {
            Url = "api/v1/quavera/task/ai/extend/single";
        }

        
    }
}
