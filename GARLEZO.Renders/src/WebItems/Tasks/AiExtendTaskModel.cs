/*
 * Describes one video-repair task as the server returns it, mapping snake_case JSON keys to
 * properties and taking its identifier from IdModel. Its only logic is ShowId, a display id built
 * from CreateTime, Owner and daily_task_index on first read and cached in a private field.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Models.BigDatas.Projects;
using GARLEZO.Renders.Models.Commons;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 视频修复返回-子文件
    /// </summary>
    public class AiExtendTaskModel :IdModel
    {
        public string Name { get; set; }
        [JsonProperty("task_id")]
        public long TaskId { get; set; }
        /// <summary>
        /// Cache for the built display id; null means it has not been built yet.
        /// </summary>
        private string sid = null;
        /// <summary>
        /// 静态ID
        /// </summary>
        public string ShowId
        {
            get => GetShowId();
        }
        /// <summary>
        /// Builds the id only on the first read and returns the cached string after that. Changes
        /// to CreateTime, Owner or daily_task_index made after that first read do not show up in
        /// ShowId.
        /// </summary>
        private string GetShowId()
        {
            if (sid == null)
            {
                // Joins a literal K, the creation day formatted as yyMMdd,
                // RenderTaskModel.ExchargeUserId(Owner), and daily_task_index zero-padded to at
                // least three digits (7 gives 007, 1234 stays 1234).
                sid = "K" + DateTimeEx.GetDateTime(CreateTime).ToString("yyMMdd") + RenderTaskModel.ExchargeUserId(Owner) + daily_task_index.ToString("D3");
            }
            return sid;
        }

        /// <summary>
        /// 摄影机
        /// </summary>
        public string Camera { get; set; }

        public long Owner { get; set; }
        [JsonProperty("owner_name")]
        public string OwnerName { get; set; }
        [JsonProperty("owner_parent_id")]
        public long OwnerParentId { get; set; }
        [JsonProperty("create_time")]
        public long CreateTime { get; set; }
        [JsonProperty("complete_time")]
        public long CompleteTime { get; set; }
        [JsonProperty("original_width")]
        public int OriginalWidth { get; set; }
        [JsonProperty("original_height")]
        public int OriginalHeight { get; set; }
        [JsonProperty("output_width")]
        public int OutputWidth { get; set; }
        [JsonProperty("output_height")]
        public int OutputHeight { get; set; }
        [JsonProperty("file_count")]
        public int FileCount { get; set; }
        [JsonProperty("completed_count")]
        public int CompletedCount { get; set; }
        public List<string> Output { get; set; }
        public int DataCenter { get; set; }

        public int Gross { get; set; }

        /// <summary>
        /// Feeds the last part of ShowId; binds to a JSON key of the same name.
        /// </summary>
        public int daily_task_index { get; set; }
        public int Status { get; set; }
        public AiExtendTaskModel() : base()
        {
        }
    }
}
