using System;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Complated fires on success and Errored on failure; the Do methods let implementers process
    /// the result first.
    /// </summary>
    public interface IApiBasicCanEvent<TResultData> where TResultData : IApiResultBasic
    {
        /// <summary>
        /// 完成请求的回调
        /// </summary>
        event EventHandler<ApiEventArgs<TResultData>> Complated;

        /// <summary>
        /// 完成请求失败的回调
        /// </summary>
        event EventHandler<ApiEventArgs<TResultData>> Errored;

        /// <summary>
        /// Complated时下的处理
        /// </summary>
        /// <param name="result">返回数据。为了处理不同条件下的返回值</param>
        void DoError(ApiEventArgs<TResultData> result);


        /// <summary>
        /// Complated时下的处理
        /// </summary>
        /// <param name="result">返回数据。为了处理不同条件下的返回值</param>
        void DoComplate(ApiEventArgs<TResultData> result);
    }
}
