/*
 * Holds the state of one transfer that ConfigToTransfer reads and TransfreToConfig writes,
 * together with its block entries and timing records. Subclasses keep their own fields as strings
 * in OtherParamters, for example the zip id or the upload engine. TransferRecordModel writes its
 * begin and end times as Unix timestamps through Newtonsoft's UnixDateTimeConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class TransferConfig
    {
        public string TaskName { get; set; }
        public int Version { get; set; }
        /// <summary>
        /// 0X 1XX
        /// </summary>
        public int Server { get; set; }
        /// <summary>
        /// Upload
        /// Upload2
        /// Download
        /// Download2
        /// ZipItem
        /// </summary>
        public TransferType Cate { get; set; }
        /// <summary>
        /// task1/task2
        /// </summary>
        public string TaskShow { get; set; }
        /// <summary>
        /// sliceitem1.kx
        /// sliceitem1.kx.part1
        /// sliceitem1.kx.part1.mp4
        /// </summary>
        public string Filename { get; set; }
        public List<long> TaskId { get; set; }
        /// <summary>
        /// length
        /// filezise
        /// zipsize
        /// </summary>
        public long FileSize { get; set; }
        /// <summary>
        /// datacenter
        /// </summary>
        public int? DataCenter { get; set; }
        /// <summary>
        /// Block entries; each TransferItemConfig holds a block's position, size, index and offset.
        /// </summary>
        public List<TransferItemConfig> Items { get; set; }
        /// <summary>
        /// 已完成的块数
        /// </summary>
        public List<int> CompleteBlockList { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 其他参数
        /// id
        /// text
        /// </summary>
        public Dictionary<string, string> OtherParamters { get; set; }
        /// <summary>
        /// 上传速度记录
        /// </summary>
        public List<TransferRecordModel> RecordList { get; set; }

        public int Priority { get; set; }
        /// <summary>
        /// 已使用经历的时间
        /// </summary>
        public long UsedTimespan { get; set; }
        /// <summary>
        /// 超时的上传小块
        /// </summary>
        public List<TransferItemConfig> TimeoutBlockList { get; set; }
        /// <summary>
        /// 开始时写入，开启一个item前写入index
        /// </summary>
        public long NextTransferIndex { get; set; }
        /// <summary>
        /// 开始时写入，开启一个item前写入position
        /// </summary>
        public long NextTransferPosition { get; set; }
        /// <summary>
        /// 已上传但未确认上传
        /// </summary>
        public List<TransferItemConfig> ComplateBlockItems { get; set; }
        /// <summary>
        /// 已完成进度
        /// </summary>
        public long ComplatedTransferPostion { get; set; }
        public List<string> ShowIdList { get; set; }
    }
    /// <summary>
    /// For engine 0, the upload task sets OffsetPosition to 0 on every saved item before saving.
    /// </summary>
    public class TransferItemConfig
    {
        public long Postion { get; set; }
        public long BlockSize { get; set; }
        public int Index { get; set; }
        public long OffsetPosition { get; set; }
    }

    public class TransferRecordModel
    {
        /// <summary>
        /// A fixed reference time used only by ToString, so logged times come out as short
        /// millisecond counts and not as full dates.
        /// </summary>
        static DateTime offsettime = new DateTime(2022, 1, 1);
        public int Index { get; set; }
        /// <summary>
        /// UnixDateTimeConverter stores whole seconds since the Unix epoch, so parts of a second
        /// are lost in JSON.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime BeginTime { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime EndTime { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// Prints {Index, begin-end, Size} with times as whole milliseconds since offsettime. For
        /// example, Index 3 running from 1500 ms to 2750 ms with Size 4096 prints {3, 1500-2750,
        /// 4096}.
        /// </summary>
        public override string ToString()
        {
            return $"{{{Index}, {(long)(BeginTime - offsettime).TotalMilliseconds}-{(long)(EndTime - offsettime).TotalMilliseconds}, {Size}}}";
        }
    }

}
