namespace GARLEZO.Renders.Services.AntiVirus
{
    /// <summary>
    /// Fixed is 0 and Virused is 1.
    /// </summary>
    public enum VirusType
    {
        /// <summary>
        /// 已修复
        /// </summary>
        Fixed,
        /// <summary>
        /// 被感染文件
        /// </summary>
        Virused
    }
}
