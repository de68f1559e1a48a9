namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Error codes of the service's replies ("error"); 0 is success.
    /// </summary>
    public static class Codes
    {
        /// <summary>
        /// 缺少参数
        /// </summary>
        public const int RequireParameter = 1;
        /// <summary>
        /// 任务信息错误
        /// </summary>
        public const int BillError = 3;
        /// <summary>
        /// 任务过期，源文件已删除
        /// </summary>
        public const int Expired = 9;
        /// <summary>
        /// 打包失败
        /// </summary>
        public const int PackFailed = 60;
        /// <summary>
        /// 转换MP4失败
        /// </summary>
        public const int ConvertMp4Error = 61;
        /// <summary>
        /// 文件占用中
        /// </summary>
        public const int FileCacheInUsing = 62;
    }
}
