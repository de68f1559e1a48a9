namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// 日志记录器协议
    /// </summary>
    public interface IRecorder
    {
        /// <summary>
        /// 日志事件
        /// </summary>
        /// <param name="logm"></param>
        void Log(LogRecordModel logm);
    }
}
