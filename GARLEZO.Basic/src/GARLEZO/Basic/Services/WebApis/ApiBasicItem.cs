using Newtonsoft.Json;
using SolreRa.Shared.Recorder;
using System;
using System.Net;
using System.Threading.Tasks;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Base of the calls whose reply is parsed into a result.
    /// </summary>
    public abstract class ApiBasicItem : ApiBasic
    {
        /// <summary>
        /// Longest timeout a call is given, in milliseconds.
        /// </summary>
        public const int TimeoutMaxMS = 135000;
    }

    /// <summary>
    /// A call whose JSON reply {error, errormsg, data} is parsed into TResultData: Complated when
    /// it reports success, Errored otherwise.
    /// </summary>
    public class ApiBasicItem<TResultData> : ApiBasicItem, IApiBasicCanEvent<TResultData> where TResultData : IApiResultBasic
    {
        /// <summary>
        /// 完成请求的回调
        /// </summary>
        public event EventHandler<ApiEventArgs<TResultData>> Complated;

        /// <summary>
        /// 完成请求失败的回调
        /// </summary>
        public event EventHandler<ApiEventArgs<TResultData>> Errored;

        /// <summary>
        /// Parsed reply of the last attempt.
        /// </summary>
        public TResultData Result { get; private set; }

        protected void UpdateResult(TResultData result)
        {
            Result = result;
        }

        public virtual void DoComplate(ApiEventArgs<TResultData> result)
        {
            Complated?.Invoke(this, result);
        }

        /// <summary>
        /// Raises Errored; with no handler the error text is shown, unless PreviewDoError handles it.
        /// </summary>
        public virtual void DoError(ApiEventArgs<TResultData> result)
        {
            var handler = Errored;
            if (handler != null)
            {
                handler(this, result);
                return;
            }
            Logger.Error.LogFast("webapi errored", new LoggerArgs(Url, result?.RawData));
            bool handled = false;
            PreviewDoError?.Invoke(result == null ? default(TResultData) : result.ResultData, this, ref handled);
            if (!handled && result != null && result.ResultData != null)
            {
                ShowDefaultMsg(result.ResultData.GetErrorMsg());
            }
        }

        /// <summary>
        /// Sends the call and completes with its result when it has ended: the parsed reply on
        /// success and on an API error, null when the call failed with an exception.
        /// </summary>
        public Task<TResultData> StartAsync()
        {
            var tcs = new TaskCompletionSource<TResultData>();
            Action finished = null;
            finished = () =>
            {
                CallFinished -= finished;
                tcs.TrySetResult(ExceptionRaised ? default(TResultData) : Result);
            };
            CallFinished += finished;
            Start();
            return tcs.Task;
        }

        internal override void OnResponseText(HttpWebResponse response)
        {
            TResultData result;
            try
            {
                result = JsonConvert.DeserializeObject<TResultData>(ResultBodyText ?? "");
            }
            catch (JsonException e)
            {
                throw new WebException("invalid reply: " + e.Message, e, WebExceptionStatus.ProtocolError, null);
            }
            if (result == null)
            {
                throw new WebException("empty reply", WebExceptionStatus.ReceiveFailure);
            }
            UpdateResult(result);
            var args = new ApiEventArgs<TResultData>(result, response.Headers, response.Cookies, ResultBodyText, response.StatusCode);
            if (result.IsSuccess())
            {
                DoComplate(args);
            }
            else
            {
                DoError(args);
            }
        }
    }
}
