namespace GARLEZO.Client.PluginAutoSetup
{
    /// <summary>
    /// 任务软件类型
    /// </summary>
    public enum SoftType
    {
        /// <summary>
        /// Max
        /// </summary>
        Max = 0,
        /// <summary>
        /// Maya
        /// </summary>
        Maya = 1,
        /// <summary>
        /// C4D
        /// </summary>
        C4D = 2
    }
}
