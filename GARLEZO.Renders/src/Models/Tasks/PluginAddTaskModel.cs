/*
 * Carries the options for submitting a render task and checks the required ones before use. The
 * options include file names, software and version, plugins, render properties, cameras, frame
 * list, limits and download flags. CheckValid is the only logic: for each missing or negative
 * required field it appends a localized, newline-prefixed message to the caller's errmsg, and it
 * reports whether every check passed. CameraModel holds per-camera overrides serialized with
 * Newtonsoft, and CloneTaskCameraModel is a separate non-nullable shape used for copying cameras.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace GARLEZO.Renders.Models.Tasks
{
    /// <summary>
    /// Plugins渲染任务模型
    /// </summary>
    public class PluginAddTaskModel : ITaskNightMode
    {
        public string Name { get; set; }
        public string SceneName { get; set; }
        public string SoftName { get; set; }
        public string SoftVersion { get; set; }
        public string FileName { get; set; }
        public string FileListName { get; set; }
        public string FileJsonName { get; set; }
        public string FileRenameName { get; set; }
        public Dictionary<string, string> Plugins { get; set; }
        /// <summary>
        /// 渲染选项
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }
        /// <summary>
        /// 需要被覆盖的节点属性
        /// </summary>
        public Dictionary<string, string> Elements { get; set; }
        public string FrameList { get; set; }
        /// <summary>
        /// 不能为 空，指定任务的 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 指定 渲染 输出文件的名称，注意：扩展名应依据输出格式不同而有所不同。
        /// </summary>
        public string RenderOutputFile { get; set; }

        /// <summary>
        /// 最大渲染计算机数扩展 类型允许等于零 ，
        ///         此时，系统中该 任务的 最大机器限制的属性为空，即该任务可以被无限多的机器渲染，
        ///         从而指定最大工作机器数，参数范围[1-999999]，如果不指定，则无限制
        /// </summary>
        public int MachineLimit { get; set; }

        /// <summary>
        /// 任务超时时间，以分钟为单位，范围在60到1440之间，如果不指定，则无限制
        /// </summary>
        public int TaskTimeoutMinutes { get; set; }

        public List<CameraModel> Cameras { get; set; }

        /// <summary>输出页签属性，不存在或值为空时，不覆盖原有的渲染项属性值</summary>
        public Dictionary<string, string> Take { get; set; }
        /// <summary>不带后缀的名，已弃用，不合法的文件名将被忽略</summary>
        public string IniFile { get; set; }

        /// <summary>
        /// 占时弃用
        /// </summary>
        public string SaveType { get; set; }

        /// <summary>
        /// 占时弃用
        /// </summary>
        public List<string> ProjFileList { get; set; }
        /// <summary>
        /// 生成的上传用的配置文件的名字
        /// </summary>
        public string TempIniFile { set; get; }


        /// <summary>
        /// 0.不追加下载  1.追加下载
        /// </summary>
        public int ZipType { get; set; }

        /// <summary>
        /// 判断是否是 本任务（相对于日月星）
        /// </summary>
        public bool CancelThis { get; set; } = false;
        public int Mode { get; set; }
        public int Downloaded { get; set; }
        public bool IsNightMode { get; set; }

        public string ProcessId { get; set; }
        /// <summary>脚本模式 0为简易 1为高级</summary>
        public int PluginType { get; set; }

        /// <summary>
        /// 配置时使用组名称，不上传服务器
        /// </summary>
        public string GroupName { get; internal set; } = null;
        /// <summary>
        /// Returns true only when every check passes. errmsg is extended in place, so the caller
        /// reads it afterwards. Example: with Name and SoftVersion empty and everything else valid,
        /// two lines are appended and the result is false.
        /// </summary>
        public bool CheckValid(ref string errmsg)
        {
            // When every required field fails at once, this returns false immediately without
            // adding any message, so errmsg stays unchanged in that case.
            if (Type < 0 && TaskTimeoutMinutes < 0 && string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(FileListName)
                && string.IsNullOrEmpty(FileName) && string.IsNullOrEmpty(SoftName) && string.IsNullOrEmpty(SoftVersion)
                && string.IsNullOrEmpty(FrameList))
            {
                return false;
            }

            bool isvalid = true;

            // Zero is accepted; only negative Type values fail.
            if (Type < 0)
            {
                errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.Type");
                isvalid = false;
            }

            // Only negative values are rejected here, so 0 passes this check.
            if (TaskTimeoutMinutes < 0)
            {
                errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.TaskTimeout");
                isvalid = false;
            }

            if (string.IsNullOrEmpty(Name))
            {
                errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.TaskNameEmpty");
                isvalid = false;
            }

            // Either FileListName or FileName is enough; the message is added only when both are
            // empty.
            if (string.IsNullOrEmpty(FileListName) && string.IsNullOrEmpty(FileName))
            {
                errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.FileName");
                isvalid = false;
            }

            if (string.IsNullOrEmpty(SoftName))
            {
                errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.SoftName");
                isvalid = false;
            }

            if (string.IsNullOrEmpty(SoftVersion))
            {
                errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.SoftVersion");
                isvalid = false;
            }

            // An empty frame list is tolerated only for Maya, whose name is compared
            // case-insensitively through ToLower. Properties must also hold
            // use_layer_frame_setting set to exactly the lowercase string true. For example,
            // SoftName "Maya" with "true" passes, but "True" does not.
            if (string.IsNullOrEmpty(FrameList))
            {
                /// 处理maya，忽略帧列表
                if (SoftName != null && SoftName.ToLower() == "maya" && Properties != null && Properties.ContainsKey("use_layer_frame_setting") && Properties["use_layer_frame_setting"] == "true")
                {

                }
                else
                {
                    // Reached for any other software, or when the Maya property is missing or not
                    // exactly true.
                    errmsg += "\n" + LanguageS.GetConstText("CreateTaskService.TaskModel.FrameList");
                    isvalid = false;
                }
            }

            return isvalid;
        }
    }
    #region 相机节点
    public class CameraModel
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a camera can leave its width and height unset, unlike
        /// CloneTaskCameraModel's plain uints.
        /// </summary>
        public uint? Width { get; set; }
        public uint? Height { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Newtonsoft leaves TimeLimit out of the JSON when it is null, its default, so an unset
        /// limit is not sent.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? TimeLimit { get; set; }
        public string FrameList { get; set; }
        /// <summary>
        /// Initialized empty so callers can add entries without a null check.
        /// </summary>
        public Dictionary<string, string> AppendProperties { get; set; } = new Dictionary<string, string>();
    }
    #endregion

    /// <summary>
    /// 复制用
    /// </summary>
    public class CloneTaskCameraModel
    {
        public string Name { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
        public bool Panorama { get; set; }
        public bool Sendu { get; set; }
    }
}
