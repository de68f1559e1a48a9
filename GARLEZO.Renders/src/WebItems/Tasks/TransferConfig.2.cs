/*
 * Serializable state of one transfer task: its identity, file, size, data center, block layout,
 * completed and timed-out blocks, resume positions and string parameters. Subclasses such as
 * DownloadZip write their own values into OtherParamters and read them back on resume.
 */
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class TransferConfig
    {
        public string TaskName { get; set; }

        public int Version { get; set; }

        public int Server { get; set; }
        public TransferType Cate { get; set; }

        public string TaskShow { get; set; }
        public string Filename { get; set; }
        public List<long> TaskId { get; set; }
        public long FileSize { get; set; }
        public int? DataCenter { get; set; }
        public List<TransferItemConfig> Items { get; set; }

        public List<int> CompleteBlockList { get; set; }
        public string CreateTime { get; set; }
        /// <summary>
        /// Holds subclass values as strings; DownloadZip reads several keys by indexer, so those
        /// keys must be present when the config is loaded.
        /// </summary>
        public Dictionary<string, string> OtherParamters { get; set; }
        public List<TransferRecordModel> RecordList { get; set; }

        public int Priority { get; set; }
        public long UsedTimespan { get; set; }

        public List<TransferItemConfig> TimeoutBlockList { get; set; }

        public long NextTransferIndex { get; set; }
        public long NextTransferPosition { get; set; }

        public List<TransferItemConfig> ComplateBlockItems { get; set; }
        public long ComplatedTransferPostion { get; set; }
        public List<string> ShowIdList { get; set; }
    }
    public class TransferItemConfig
    {
        /// <summary>
        /// Byte offset and size of one block, together with its index.
        /// </summary>
        public long Postion { get; set; }
        public long BlockSize { get; set; }
        public int Index { get; set; }
    }
    public class TransferRecordModel
    {
        public int Index { get; set; }

        /// <summary>
        /// Used only by ToString, to print times as millisecond counts relative to this fixed
        /// point.
        /// </summary>
        static DateTime offsettime = new DateTime(2022, 1, 1);

        /// <summary>
        /// UnixDateTimeConverter stores both times in JSON as Unix seconds rather than as date
        /// strings.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]//利用单位类型来处理时间类型
        public DateTime BeginTime { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime EndTime { get; set; }
        public int Size { get; set; }

        public override string ToString()
        {
            // Prints {Index, begin-end, Size} with whole milliseconds since offsettime. For
            // example, index 3 running from 1.5 s to 2.5 s after it with size 4096 prints {3,
            // 1500-2500, 4096}.
            return $"{{{Index}, {(long)(BeginTime - offsettime).TotalMilliseconds}-{(long)(EndTime - offsettime).TotalMilliseconds}, {Size}}}";
        }
    }
}
