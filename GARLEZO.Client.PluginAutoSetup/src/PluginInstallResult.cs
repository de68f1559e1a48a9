namespace GARLEZO
{
    /// <summary>
    /// 插件安装结果
    /// </summary>
    public class PluginInstallResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }
        
        /// <summary>
        /// 成功消息
        /// </summary>
        public string Message { get; set; }
        
        /// <summary>
        /// 错误信息
        /// </summary>
        public string Error { get; set; }
    }
}
