namespace GARLEZO.Renders.Services.Extends
{
    /// <summary>
    /// 本地机器信息
    /// </summary>
    public class LocalMachineInfo
    {
        /// <summary>
        /// 密钥
        /// </summary>
        public string Key { get; internal set; }

        /// <summary>
        /// 本地机器操作系统的版本信息
        /// </summary>
        public string OsVersion { get; internal set; }

        /// <summary>
        /// 本地机器名称
        /// </summary>
        public string Name { get; internal set; }
    }
}
