namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 传输状态
    /// </summary>
    public enum TransferStatus
    {
        /// <summary>
        /// 排队等待中
        /// </summary>
        Waiting,
        /// <summary>
        /// 正在启动中
        /// </summary>
        Startuping,
        /// <summary>
        /// 传输中
        /// </summary>
        Transfering,
        /// <summary>
        /// 传输出错
        /// </summary>
        Errored,
        /// <summary>
        /// 正在停止中
        /// </summary>
        Completing,
        /// <summary>
        /// 停止传输完成
        /// </summary>
        Completed,
        /// <summary>
        /// 暂停中
        /// </summary>
        Pausing,
        /// <summary>
        /// 被暂停
        /// </summary>
        Paused,
        /// <summary>
        /// 用户停止的
        /// </summary>
        Stopped,
        /// <summary>
        /// 还没启动过
        /// </summary>
        Unstart,
        /// <summary>
        /// 服务器网络繁忙，传输线程等待中
        /// </summary>
        ServerBusyWaiting,
        /// <summary>
        /// 文件验证中
        /// </summary>
        Verifying,
        /// <summary>
        /// 重新开始传输
        /// </summary>
        ReTransferring,
        // Names the screens use for the states above.
        Wait = Waiting,
        Run = Transfering,
        Error = Errored,
        Failed = Errored,
        Complated = Completed,
        Success = Completed,
        Pasuing = Pausing,
        Pause = Paused
    }
}
