using GARLEZO.Basic.Services.Extends;
using Newtonsoft.Json;
using System;

namespace GARLEZO.Basic.Services.Upgrade
{
    /// <summary>
    /// 升级和插件更新模型
    /// </summary>
    public class UpgradeModel
    {
        /// <summary>
        /// 升级版本
        /// </summary>
        [JsonProperty("version")]
        public Version Version { get; set; }

        /// <summary>
        /// 升级日志
        /// </summary>
        [JsonProperty("log")]
        public string Log { get; set; }

        /// <summary>
        /// 强制升级
        /// </summary>
        [JsonProperty("must")]
        public bool IsMust { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        [JsonProperty("file")]
        public string File { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// 是否测试版本
        /// </summary>
        public bool TestMode { get; set; }
        /// <summary>
        /// 升级时间戳
        /// </summary>
        public long UpdateTime { get; set; }
        /// <summary>
        /// Formats the numeric timestamp with the same helper used for the upgrade callback.
        /// </summary>
        public string UpdateTimeShow => UpdateTime.GetDateTimeText();
        /// <summary>
        /// 插件名称
        /// </summary>
        public string Software { get; set; }

        /// <summary>
        /// 操作系统版本
        /// </summary>
        public string OsVersion { get; set; }
    }
}
