using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 服务器测速API响应结果
    /// </summary>
    internal class SpeedTestApiResult : IApiResultBasic
    {
        /// <summary>
        /// 错误码（0=成功）
        /// </summary>
        public int error { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string errormsg { get; set; }

        /// <summary>
        /// 成功时服务器返回的字节数
        /// </summary>
        public long data { get; set; }

        /// <summary>
        /// 判断请求是否成功
        /// </summary>
        public bool IsSuccess()
        {
            // Only error code 0 counts as success. The getters expose the raw fields to the base
            // request.
            return error == 0;
        }

        /// <summary>
        /// 获取错误码
        /// </summary>
        public string GetErrorCode()
        {
            return error.ToString();
        }

        /// <summary>
        /// 获取错误信息
        /// </summary>
        public string GetErrorMsg()
        {
            return errormsg;
        }

        /// <summary>
        /// 获取原始错误信息
        /// </summary>
        public string GetErrorMsgRaw()
        {
            // Returns the same text as GetErrorMsg, because there is no separate raw message.
            return errormsg;
        }
    }
}
