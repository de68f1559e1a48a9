namespace GARLEZO.Basic.Models.LocalStorage
{
    /// <summary>
    /// Kinds of notifications beyond the numbers 1 (task finished) and 2 (warning).
    /// </summary>
    public enum NotifyType
    {
        /// <summary>
        /// 任务下载完成
        /// </summary>
        Taskdownloadnotification = 3
    }
}
