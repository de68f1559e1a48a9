/*
 * Requests one page of video-repair tasks, read into AiExtendPageModel. PageIndex and PageSize are
 * strings stored as the request parameters page and count, the same names as the Page and Count
 * fields of the result model.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.BigDatas.Requests;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 获取视频修复列表
    /// </summary>
    public class GetAiExtendTaskListItem : ApiBasicItemResultData<AiExtendPageModel>
    {
        /// <summary>
        /// 页数
        /// </summary>
        public string PageIndex { get => GetParamter("page"); set => SetParamter("page", value); }
        /// <summary>
        /// 每页几个
        /// </summary>
        public string PageSize { get => GetParamter("count"); set => SetParamter("count", value); }

        public GetAiExtendTaskListItem() : base()
        {
            Url = "api/v1/quavera/task/ai/extend/list";
        }
    }
}
