/*
 * Holds one row of a render frame list as read by Newtonsoft.Json. Each row carries identifiers,
 * start and finish times for the main render and for a second light-job pass, a numeric status,
 * charged amounts, output file details and counts of render machines. A property with a
 * JsonProperty attribute binds to the lowercase key it names. The rest bind by their own property
 * name, which Newtonsoft matches without regard to case.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class FrameListModel
    {
        [JsonProperty("id")]
        public long ID { get; set; }
        [JsonProperty("frameindex")]
        public int FrameIndex { get; set; }
        /// <summary>
        /// 真正提交渲染时间
        /// </summary>
        [JsonProperty("startrendertime")]
        public long StartRenderTime { get; set; }
        [JsonProperty("starttime")]
        public long StartTime { get; set; }
        /// <summary>
        /// CompletedTime pairs with StartTime. The light-job pair below uses the keys
        /// "lightjobstartrendertime" and "lightjobcompletedtime" but the properties LightStartTime
        /// and LightEndTime, so search by the JSON key when tracing a server field.
        /// </summary>
        [JsonProperty("completedtime")]
        public long CompletedTime { get; set; }
        /// <summary>
        /// 第二个渲染开始时间
        /// </summary>
        [JsonProperty("lightjobstartrendertime")]
        public long LightStartTime { get; set; }
        /// <summary>
        /// 第二个渲染结束时间
        /// </summary>
        [JsonProperty("lightjobcompletedtime")]
        public long LightEndTime { get; set; }

        /// <summary>
        /// 0=Init
        /// 1=StartCompute
        /// 2=StartRender
        /// 3=PartFileCopying
        /// 4=FileCopying
        /// 5=Rendering
        /// 6=Paused
        /// 7=Suspended
        /// 8=Done
        /// 9=Failed
        /// 10=AlreadyRendered
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// camera is declared in lowercase, unlike its neighbours. Its JSON key is set explicitly,
        /// so the property name plays no part in binding.
        /// </summary>
        [JsonProperty("rendermachine")]
        public string RenderMachine { get; set; }
        [JsonProperty("camera")]
        public string camera { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [JsonProperty("gross")]
        public long Gross { get; set; }

        /// <summary>
        /// 色彩金额
        /// </summary>
        [JsonProperty("lightjobgross")]
        public long LightJobGross { get; set; }

        /// <summary>
        /// FilePath and FileSize describe the frame's output as one location and size, while the
        /// Files list further down holds per-file entries as FrameFileModel.
        /// </summary>
        [JsonProperty("filepath")]
        public string FilePath { get; set; }
        [JsonProperty("filesize")]
        public long FileSize { get; set; }

        /// <summary>
        /// Progress and Frames arrive as strings rather than numbers, so any arithmetic on them
        /// needs parsing first.
        /// </summary>
        [JsonProperty("progress")]
        public string Progress { get; set; }

        [JsonProperty("frames")]
        public string Frames { get; set; }

        [JsonProperty("softversion")]
        public string Softversion { get; set; }

        /// <summary>
        /// taskid and lightjobtaskid below have no attribute, so they bind to keys spelled like the
        /// property names rather than to a renamed key.
        /// </summary>
        [JsonProperty("rendertaskid")]
        public long Rendertaskid { get; set; }

        /// <summary>
        /// 大任务id
        /// </summary>
        public long taskid { get; set; }

        /// <summary>
        /// 第二渲染大任务id
        /// </summary>
        public long lightjobtaskid { get; set; }
        /// <summary>
        /// 当前这个任务的渲染时间
        /// </summary>
        [JsonProperty("rendertime")]
        public long RenderTime { get; set; }
        /// <summary>
        /// 当前渲染机数量
        /// </summary>
        [JsonProperty("rendertimethread")]
        public long RenderTimeThread { get; set; }

        /// <summary>
        /// 当前第二个色彩渲染机数量
        /// </summary>
        [JsonProperty("lightjobrendertimethread")]
        public long RenderTimeThreadLight { get; set; }

        /// <summary>
        /// 文件列表
        /// </summary>
        [JsonProperty("files")]
        public List<FrameFileModel> Files { get; set; }

        /// <summary>
        /// 色彩工作站任务状态
        /// </summary>
        public int LightJobFrame { get; set; }
        /// <summary>
        /// 渲染状态
        /// </summary>
        public int LightJobStatus { get; set; }

        /// <summary>
        /// 代理商全局设置
        /// </summary>
        public long agencyusergross {  get; set; }
        /// <summary>
        /// 节点数据版本号
        /// 用于区分【旧服务器集群】和【新服务器集群】
        /// </summary>
        public int DataCenter { get; set; } = 0;
        /// <summary>
        /// 文件服务器
        /// </summary>
        public int Server { get; set; } = 0;
    }
}
