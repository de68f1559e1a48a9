/*
 * Holds one page of the video-repair task list from the server. TotalPage and TotalCount read
 * snake_case JSON keys, while Page, Count and List bind by their own property names.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.BigDatas.Commons;
using GARLEZO.Renders.Models.BigDatas.Projects;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 视频修复返回
    /// </summary>
    public class AiExtendPageModel
    {

        /// <summary>
        /// 总页数
        /// </summary>
        [JsonProperty("total_page")]
        public int TotalPage { get; set; }
        /// <summary>
        /// 总记录数
        /// </summary>
        [JsonProperty("total_count")]
        public long TotalCount { get; set; }
        /// <summary>
        /// 第几页
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// 每页记录数
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// The tasks on this page, each read into an AiExtendTaskModel.
        /// </summary>
        public List<AiExtendTaskModel> List { get; set; }
    }
}
