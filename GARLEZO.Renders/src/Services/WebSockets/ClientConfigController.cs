/*
 * Handles client_config socket actions by copying settings into static state. upload.change sets
 * TransferItemBase.IsUploadBuildHash from BlockHash and raises the static UploadConfigChanged
 * event. other.change overwrites the two static flags. Because the state is static, every
 * controller instance and reader sees the latest values.
 */
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Renders.WebItems.Tasks;
using System;

namespace GARLEZO.Renders.Services.WebSockets
{
    /// <summary>
    /// 客户端配置修改接口
    /// </summary>
    [Controller("client_config")]
    public class ClientConfigController : ControllerBasic
    {
        /// <summary>
        /// 上传配置改变
        /// </summary>
        [Action("upload.change")]
        public object UploadConfigChange(UploadConfigChangeModel model)
        {
            TransferItemBase.IsUploadBuildHash = model.BlockHash;
            // Raised after the static flag is updated, so handlers already observe the new hashing
            // setting.
            UploadConfigChanged?.Invoke(this, model);
            return Success();
        }

        public static event EventHandler<UploadConfigChangeModel> UploadConfigChanged;

        public static bool CreateTaskPasued { get; set; } = false;

        /// <summary>
        /// Starts true until an other.change action replaces it.
        /// </summary>
        public static bool OutputVerboseLog { set; get; } = true;
        /// <summary>
        /// 其他修改的选项，目前就两个
        /// </summary>
        [Action("other.change")]
        public object OtherConfigChange(OtherConfigChangeModel model)
        {
            CreateTaskPasued = model.CreateTaskPaused;
            OutputVerboseLog = model.OutputVerboseLog;
            return Success();
        }
    }

    /// <summary>
    /// 快传检测文件是否存在的之前生成MD5的配置
    /// </summary>
    public class UploadConfigChangeModel
    {
        /// <summary>
        /// 检测文件是否存在之前先生成MD5
        /// </summary>
        public bool BlockHash { get; set; }
    }

    public class OtherConfigChangeModel
    {
        /// <summary>
        /// 创建任务暂停
        /// </summary>
        public bool CreateTaskPaused { get; set; }
        /// <summary>
        /// 输出更多的日志，目前是客户端上传渲染日志
        /// </summary>
        public bool OutputVerboseLog { set; get; } = true;
    }
}
