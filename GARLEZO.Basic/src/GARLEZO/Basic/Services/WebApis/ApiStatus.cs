namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Overall outcome of a group of API calls.
    /// </summary>
    public enum ApiGroupStatus
    {
        /// <summary>
        /// 全部成功
        /// </summary>
        AllSuccess,
        /// <summary>
        /// 全部失败
        /// </summary>
        AllError,
        /// <summary>
        /// 两者状态都有
        /// </summary>
        Both,
        /// <summary>
        /// The same as AllSuccess.
        /// </summary>
        Complated = AllSuccess
    }

    /// <summary>
    /// Progress points in order, from Start through reading the response, for hooks and logging.
    /// </summary>
    public enum ApiItemStatus
    {
        /// <summary>
        /// 开始Start 之时
        /// </summary>
        StartBegin,
        /// <summary>
        /// 准备开始之时
        /// </summary>
        PrestartBegin,
        /// <summary>
        /// 准备开始之后
        /// </summary>
        PrestartEnd,
        /// <summary>
        /// 制作参数之前
        /// </summary>
        MakeParamtersBegin,
        /// <summary>
        /// 制作Host之前
        /// </summary>
        FillHostBegin,
        /// <summary>
        /// 制作Host之后
        /// </summary>
        FilHostEnd,
        /// <summary>
        /// Create Request
        /// </summary>
        RequestCreated,
        /// <summary>
        /// Request Header加载完
        /// </summary>
        RequestHeaderComplated,
        /// <summary>
        /// 发送结束
        /// </summary>
        RequestSendComplated,
        /// <summary>
        /// 获取响应 完毕
        /// </summary>
        ResponseGetCompleted,
        /// <summary>
        /// 读取响应结果完毕
        /// </summary>
        ResponseReadCompleted
    }
}
