namespace GARLEZO.Renders.Models.Optionals
{
    using System;

    /// <summary>
    /// Flags: All equals Upload | Download (1 | 2 = 3).
    /// </summary>
    [Flags]
    public enum AutoShutdownCate
    {
        /// <summary>
        /// 无任务是不自动关机
        /// </summary>
        No = 0,
        /// <summary>
        /// 上传任务完成后自动关机
        /// </summary>
        Upload = 1,
        /// <summary>
        /// 下载任务完成后自动关机
        /// </summary>
        Download = 2,
        /// <summary>
        /// 所有任务完成后自动关机
        /// </summary>
        All = 3,
        Nothing = No
    }
}
