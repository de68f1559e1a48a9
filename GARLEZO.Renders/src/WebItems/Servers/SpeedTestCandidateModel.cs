namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 测速候选线路模型
    /// </summary>
    internal class SpeedTestCandidateModel
    {
        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// ISP运营商
        /// </summary>
        public ISPCate ISP { get; set; }

        /// <summary>
        /// 服务器数据库ID
        /// </summary>
        public int ServerId { get; set; }
    }
}
