namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 服务器测速结果模型
    /// </summary>
    internal class SpeedTestResultModel
    {
        /// <summary>
        /// 测速的IP地址
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// ISP运营商
        /// </summary>
        public ISPCate ISP { get; set; }

        /// <summary>
        /// 速度（MB/s）
        /// </summary>
        public double SpeedMBps { get; set; }

        /// <summary>
        /// 延迟（毫秒）
        /// </summary>
        public int LatencyMs { get; set; }

        /// <summary>
        /// 测试持续时间（毫秒）
        /// </summary>
        public long TestDurationMs { get; set; }

        /// <summary>
        /// 接收的字节数
        /// </summary>
        public long BytesReceived { get; set; }

        /// <summary>
        /// 测速是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 数据中心ID
        /// </summary>
        public int DataCenterId { get; set; }

        /// <summary>
        /// 服务器数据库ID
        /// </summary>
        public int ServerId { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }
    }
}
