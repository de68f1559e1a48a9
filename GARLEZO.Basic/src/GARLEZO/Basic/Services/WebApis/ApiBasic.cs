using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Services.Third;
using SolreRa.Shared.Recorder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Builds the host for a data center number, varying for uploads and transfer items.
    /// </summary>
    public delegate string BuildDataCenterHost(ApiBasic api, int dc, bool isUpload, bool isTransferItem);

    /// <summary>
    /// Set handled to true to stop the default error handling.
    /// </summary>
    public delegate void DelegatePreviewDoError(IApiResultBasic apiResult, ApiBasic apiBasic, ref bool handled);

    /// <summary>
    /// UsedDataCenter records which data center served the request.
    /// </summary>
    public interface IApiBasic
    {
        int UsedDataCenter { set; get; }
        string Url { set; get; }
    }

    /// <summary>
    /// One call to the service's web API: builds the address from Host, Url and the query
    /// parameters, sends it with System.Net.HttpWebRequest on a worker thread, and reports
    /// through the events. Handlers may throw RestartCallException to send the call again, or
    /// StopCallException to end it.
    /// </summary>
    public class ApiBasic : IApiBasic
    {
        #region 全局配置

        /// <summary>
        /// Setting that points the clients at a service: the environment variable GARLEZO_API_HOST,
        /// else the stand-in service on this machine.
        /// </summary>
        public const string HostSettingName = "GARLEZO_API_HOST";

        /// <summary>
        /// 默认Query参数构造函数
        /// </summary>
        public static Func<Dictionary<string, string>> BuilderDefaultQueryFunc { get; set; }

        /// <summary>
        /// 默认Header构造函数
        /// </summary>
        public static Func<Dictionary<string, string>> BuilderDefaultHeadersFunc { get; set; }

        /// <summary>
        /// The service's address from the setting GARLEZO_API_HOST, as scheme://host[:port]/; null when it is not set.
        /// Where set, it takes the place of the hosts that the code names.
        /// </summary>
        public static string SettingHost
        {
            get
            {
                var host = Environment.GetEnvironmentVariable(HostSettingName);
                if (string.IsNullOrEmpty(host))
                {
                    return null;
                }
                return host.EndsWith("/") ? host : host + "/";
            }
        }

        /// <summary>
        /// 默认Host构造函数，返回 scheme://host[:port]/
        /// </summary>
        public static Func<string> BuilderDefaultHost { get; set; } = () => SettingHost ?? "http://127.0.0.1:5080/";

        /// <summary>
        /// 依据数据中心返回Host的函数; without one the default host is used.
        /// </summary>
        public static BuildDataCenterHost BuildDataCenterHost { get; set; }

        /// <summary>
        /// Runs before the default error handling of an Errored call that nobody subscribed to.
        /// </summary>
        public static DelegatePreviewDoError PreviewDoError { get; set; }

        /// <summary>
        /// Cookie header text the service has set, session first: "Session=abc; lang=en;".
        /// </summary>
        public static string Cookies { get; private set; }

        private static readonly List<KeyValuePair<string, string>> cookieList = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Sent as User-Agent when it is not null.
        /// </summary>
        public static string DefaultUserAgent { get; set; }

        /// <summary>
        /// Host to use instead of a host whose name cannot be resolved, e.g. "https://a.example/" to "https://ip/".
        /// </summary>
        public static Dictionary<string, string> HostMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Session generation, raised on each logout.
        /// </summary>
        public static int S_LoginIndex { get; set; }

        public static string S_LoginnedUserName { get; set; }

        /// <summary>
        /// Called when the server's certificate is refused.
        /// </summary>
        public static Action SslError { get; set; }

        /// <summary>
        /// Use the system proxy; otherwise connect directly.
        /// </summary>
        public static bool UsedSystemProxy { get; set; }

        /// <summary>
        /// Calls that do not ask for the system thread pool run here, at most ten at a time.
        /// </summary>
        private static readonly ThreadWorkPool WorkPool = new ThreadWorkPool();

        #endregion

        #region 请求配置

        public int UsedDataCenter { get; set; }

        /// <summary>
        /// Relative address, with or without a leading '/', its path already encoded.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// scheme://host[:port]/; when set it is used instead of the data center or default host.
        /// </summary>
        public string Host { get; set; }

        public string Method { get; set; } = "GET";

        /// <summary>
        /// 请求超时(毫秒)
        /// </summary>
        public int RequestTimeout { get; set; } = 30000;

        /// <summary>
        /// null: the default host; -1: any region; n: data center n.
        /// </summary>
        public int? DataCenter { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// No message is shown for transport failures that nobody handles.
        /// </summary>
        public bool IsGnoreWebException { get; set; }

        /// <summary>
        /// A 404 means no data: the call ends without any event.
        /// </summary>
        public bool IsGnore404 { get; set; }

        /// <summary>
        /// Leaves this call out of the request log.
        /// </summary>
        public bool IsGnoreApiRecored { get; set; }

        /// <summary>
        /// Sends the stored cookies.
        /// </summary>
        public bool UsedCookie { get; set; } = true;

        /// <summary>
        /// Logs the request body too.
        /// </summary>
        public bool LogContent { get; set; }

        /// <summary>
        /// Logs the response body too.
        /// </summary>
        public bool RecordResult { get; set; }

        public bool UsedSystemThreadPool { get; set; }

        public bool IsTransferItem { get; set; }

        public bool IsUpload { get; set; }

        /// <summary>
        /// Each restart after a timeout waits longer, up to ApiBasicItem.TimeoutMaxMS.
        /// </summary>
        public bool UsedTimeoutZoom { get; set; } = true;

        /// <summary>
        /// How many timeouts are retried without asking.
        /// </summary>
        public int TimeoutAutoRestartCount { get; set; }

        public int TimeoutRestartCount { get; protected set; }

        /// <summary>
        /// Ends the call instead of the next restart.
        /// </summary>
        public bool StopApiCaller { get; set; }

        public string UsedCurrentHost { get; protected set; }

        public TimeSpan HttpUsingTime { get; protected set; }

        protected string ResultBodyText { get; set; }

        /// <summary>
        /// Query parameters; values are strings, or lists written as repeated keys.
        /// </summary>
        public Dictionary<string, object> QueryParamters { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Where the current attempt has got to.
        /// </summary>
        protected ApiItemStatus ItemStatus { get; private set; }

        /// <summary>
        /// Body text written by the base for the log.
        /// </summary>
        private string sentContent;

        /// <summary>
        /// Set when an attempt raised Exception, so StartAsync returns null.
        /// </summary>
        internal bool ExceptionRaised { get; private set; }

        /// <summary>
        /// Raised once the call has ended, whatever the outcome.
        /// </summary>
        internal event Action CallFinished;

        #endregion

        #region 事件

        /// <summary>
        /// Transport failures: WebException (timeouts, HTTP status 400 and above) and IOException.
        /// </summary>
        public event EventHandler<ApiExceptionArgs> Exception;

        /// <summary>
        /// The call was given up after StopCallException or StopApiCaller.
        /// </summary>
        public event EventHandler GiveUpCaller;

        /// <summary>
        /// Raised before each new attempt with the number of restarts so far.
        /// </summary>
        public event EventHandler<int> Restart;

        /// <summary>
        /// A request timed out; Cancel = true sends it again.
        /// </summary>
        public event EventHandler<CancelEventArgs> Timeout;

        #endregion

        #region 参数

        protected string GetParamter(string key)
        {
            return QueryParamters.TryGetValue(key, out var v) ? v?.ToString() : null;
        }

        protected void SetParamter(string key, string value)
        {
            QueryParamters[key] = value;
        }

        protected T GetParamterObject<T>(string key)
        {
            return QueryParamters.TryGetValue(key, out var v) && v is T t ? t : default(T);
        }

        protected void SetParamterObject(string key, object value)
        {
            QueryParamters[key] = value;
        }

        #endregion

        #region 执行

        /// <summary>
        /// Sends the call on a worker thread and returns at once.
        /// </summary>
        public virtual void Start()
        {
            if (UsedSystemThreadPool)
            {
                ThreadPool.QueueUserWorkItem(p => Call());
            }
            else
            {
                WorkPool.QueueUserWorkItem(p => Call(), null);
            }
        }

        /// <summary>
        /// Sends the call on the caller's thread; the events have run when it returns.
        /// </summary>
        public void StartSync()
        {
            Call();
        }

        private void Call()
        {
            int restartCount = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        CallOnce();
                        return;
                    }
                    catch (RestartCallException)
                    {
                        restartCount++;
                        try
                        {
                            Restart?.Invoke(this, restartCount);
                        }
                        catch (StopCallException)
                        {
                            StopApiCaller = true;
                        }
                        if (StopApiCaller)
                        {
                            GiveUpCaller?.Invoke(this, EventArgs.Empty);
                            return;
                        }
                    }
                    catch (StopCallException)
                    {
                        GiveUpCaller?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Error.LogFast("webapi handler failed", new LoggerArgs(Url, e));
            }
            finally
            {
                CallFinished?.Invoke();
            }
        }

        /// <summary>
        /// One attempt. A RestartCallException or StopCallException leaves it for Call to handle.
        /// </summary>
        private void CallOnce()
        {
            ExceptionRaised = false;
            ResultBodyText = null;
            sentContent = null;
            ItemStatus = ApiItemStatus.StartBegin;
            HttpWebResponse response = null;
            var watch = Stopwatch.StartNew();
            bool delivered = false;
            try
            {
                ItemStatus = ApiItemStatus.PrestartBegin;
                PreStart();
                ItemStatus = ApiItemStatus.PrestartEnd;
                ItemStatus = ApiItemStatus.FillHostBegin;
                FillHost();
                ItemStatus = ApiItemStatus.FilHostEnd;
                ItemStatus = ApiItemStatus.MakeParamtersBegin;
                var request = MakeRequest();
                ItemStatus = ApiItemStatus.RequestCreated;
                RewriteRequest(request);
                // An item that sends its request itself returns no request here.
                if (request == null)
                {
                    return;
                }
                ItemStatus = ApiItemStatus.RequestSendComplated;
                using (StartAbortTimer(request))
                {
                    response = (HttpWebResponse)request.GetResponse();
                    ItemStatus = ApiItemStatus.ResponseGetCompleted;
                    KeepCookies(response.Cookies);
                    delivered = true;
                    ReadResponse(response);
                }
                ItemStatus = ApiItemStatus.ResponseReadCompleted;
                HttpUsingTime = watch.Elapsed;
                RecordCall(null);
            }
            catch (RestartCallException)
            {
                throw;
            }
            catch (StopCallException)
            {
                throw;
            }
            catch (System.Exception e) when (!delivered || e is IOException || e is WebException)
            {
                HttpUsingTime = watch.Elapsed;
                OnCallException(e);
            }
            finally
            {
                response?.Close();
            }
        }

        /// <summary>
        /// Aborts a request whose reply, read to its end, takes longer than its timeout.
        /// </summary>
        private IDisposable StartAbortTimer(HttpWebRequest request)
        {
            if (request.Timeout <= 0)
            {
                return null;
            }
            var timer = new System.Timers.Timer(request.Timeout) { AutoReset = false };
            timer.Elapsed += (s, e) => request.Abort();
            timer.Start();
            return timer;
        }

        private void OnCallException(System.Exception e)
        {
            var webEx = e as WebException;
            var status = (webEx?.Response as HttpWebResponse)?.StatusCode;
            if (webEx?.Response is HttpWebResponse r)
            {
                KeepCookies(r.Cookies);
            }
            if (status == HttpStatusCode.NotFound && IsGnore404)
            {
                return;
            }
            if (webEx != null && (webEx.Status == WebExceptionStatus.TrustFailure || webEx.Status == WebExceptionStatus.SecureChannelFailure))
            {
                SslError?.Invoke();
            }
            if (webEx != null && webEx.Status == WebExceptionStatus.NameResolutionFailure && Host == null && UsedCurrentHost != null
                && HostMap.TryGetValue(UsedCurrentHost, out var mapped))
            {
                Host = mapped;
                throw new RestartCallException();
            }
            bool timeout = webEx != null && (webEx.Status == WebExceptionStatus.Timeout || webEx.Status == WebExceptionStatus.RequestCanceled);
            if (timeout)
            {
                var args = new CancelEventArgs();
                Timeout?.Invoke(this, args);
                if (args.Cancel || TimeoutRestartCount < TimeoutAutoRestartCount)
                {
                    TimeoutRestartCount++;
                    throw new RestartCallException();
                }
            }
            ExceptionRaised = true;
            RecordCall(e);
            var handler = Exception;
            if (handler != null)
            {
                handler(this, new ApiExceptionArgs(e));
            }
            else if (!IsGnoreWebException)
            {
                ShowDefaultMsg("网络连接失败，请检查网络后重试。");
            }
        }

        /// <summary>
        /// Message for a failure nobody handles. Outside a running client no box is shown.
        /// </summary>
        internal void ShowDefaultMsg(string msg)
        {
            try
            {
                MsgBoxEx.ShowMsg(this, msg);
            }
            catch (System.Exception e)
            {
                Logger.Error.LogFast("webapi message not shown", new LoggerArgs(msg, e.Message));
            }
        }

        #endregion

        #region 可重写的步骤

        /// <summary>
        /// Runs on the worker thread before each attempt.
        /// </summary>
        protected virtual void PreStart()
        {
        }

        /// <summary>
        /// Chooses the host: Host if set, else the data center's, else the default one.
        /// </summary>
        protected virtual void FillHost()
        {
            string host = Host;
            if (string.IsNullOrEmpty(host))
            {
                if (DataCenter.HasValue && BuildDataCenterHost != null)
                {
                    host = BuildDataCenterHost(this, DataCenter.Value, IsUpload, IsTransferItem);
                }
                if (string.IsNullOrEmpty(host))
                {
                    host = BuilderDefaultHost?.Invoke();
                }
            }
            UsedDataCenter = DataCenter ?? -1;
            UsedCurrentHost = host;
        }

        /// <summary>
        /// Full address of the call: host, Url and query.
        /// </summary>
        protected string BuildRequestUrl()
        {
            var url = Url ?? "";
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = (UsedCurrentHost ?? "").TrimEnd('/') + "/" + url.TrimStart('/');
            }
            var query = new List<string>();
            foreach (var item in QueryParamters)
            {
                if (item.Value is IEnumerable list && !(item.Value is string))
                {
                    foreach (var v in list)
                    {
                        query.Add(WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(v?.ToString() ?? ""));
                    }
                }
                else if (item.Value != null)
                {
                    query.Add(WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(item.Value.ToString()));
                }
            }
            var defaults = BuilderDefaultQueryFunc?.Invoke();
            if (defaults != null)
            {
                foreach (var item in defaults.Where(m => !QueryParamters.ContainsKey(m.Key)))
                {
                    query.Add(WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(item.Value ?? ""));
                }
            }
            if (query.Count > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", query);
            }
            return url;
        }

        /// <summary>
        /// Timeout of this attempt; with UsedTimeoutZoom it grows with each timeout restart.
        /// </summary>
        protected int CurrentTimeout
        {
            get
            {
                if (!UsedTimeoutZoom || TimeoutRestartCount == 0)
                {
                    return RequestTimeout;
                }
                return (int)Math.Min(Math.Max(RequestTimeout, ApiBasicItem.TimeoutMaxMS), (long)RequestTimeout * (1 + TimeoutRestartCount));
            }
        }

        /// <summary>
        /// Creates the request with its method, timeouts, proxy, cookies and headers.
        /// </summary>
        protected virtual HttpWebRequest MakeRequest()
        {
            var uri = new Uri(BuildRequestUrl());
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = Method ?? "GET";
            request.Timeout = CurrentTimeout;
            request.ReadWriteTimeout = CurrentTimeout;
            request.Proxy = UsedSystemProxy ? WebRequest.GetSystemWebProxy() : null;
            request.CookieContainer = new CookieContainer();
            if (UsedCookie)
            {
                lock (cookieList)
                {
                    foreach (var item in cookieList)
                    {
                        request.CookieContainer.Add(uri, new Cookie(item.Key, item.Value));
                    }
                }
            }
            if (DefaultUserAgent != null)
            {
                request.UserAgent = DefaultUserAgent;
            }
            var headers = BuilderDefaultHeadersFunc?.Invoke();
            if (headers != null)
            {
                foreach (var item in headers)
                {
                    request.Headers[item.Key] = item.Value;
                }
            }
            ItemStatus = ApiItemStatus.RequestHeaderComplated;
            return request;
        }

        /// <summary>
        /// Writes the body; the base sends none. Items with a body override this.
        /// </summary>
        protected virtual void RewriteRequest(HttpWebRequest request)
        {
        }

        /// <summary>
        /// Writes a text body with its content type.
        /// </summary>
        protected void WriteBody(HttpWebRequest request, string contentType, string content)
        {
            if (request == null)
            {
                return;
            }
            sentContent = content;
            var bytes = Encoding.UTF8.GetBytes(content ?? "");
            request.ContentType = contentType;
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Reads the body as text into ResultBodyText and hands it on for parsing.
        /// </summary>
        protected virtual void ReadResponse(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                ResultBodyText = reader.ReadToEnd();
            }
            OnResponseText(response);
        }

        /// <summary>
        /// Parses ResultBodyText; ApiBasicItem&lt;T&gt; raises Complated or Errored from it.
        /// </summary>
        internal virtual void OnResponseText(HttpWebResponse response)
        {
        }

        #endregion

        #region Cookie

        private static void KeepCookies(CookieCollection cookies)
        {
            if (cookies == null || cookies.Count == 0)
            {
                return;
            }
            lock (cookieList)
            {
                foreach (Cookie cookie in cookies)
                {
                    cookieList.RemoveAll(m => m.Key == cookie.Name);
                    if (!cookie.Expired && !string.IsNullOrEmpty(cookie.Value))
                    {
                        cookieList.Add(new KeyValuePair<string, string>(cookie.Name, cookie.Value));
                    }
                }
                // The session cookie leads, as the callers that copy it expect.
                var ordered = cookieList.OrderBy(m => m.Key == "Session" ? 0 : 1).ToList();
                cookieList.Clear();
                cookieList.AddRange(ordered);
                Cookies = cookieList.Count == 0 ? null : string.Join(" ", cookieList.Select(m => m.Key + "=" + m.Value + ";"));
            }
        }

        #endregion

        #region 日志

        /// <summary>
        /// Entries of the request log line; overrides add theirs after the base ones.
        /// </summary>
        protected virtual void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            loglist.Add(Method);
            loglist.Add(UsedCurrentHost);
            loglist.Add(Url);
            loglist.Add((int)HttpUsingTime.TotalMilliseconds);
            if (LogContent && sentContent != null)
            {
                loglist.Add(sentContent);
            }
            if (RecordResult)
            {
                loglist.Add(ResultBodyText);
            }
        }

        /// <summary>
        /// Entries of the failure log line; overrides add theirs after the base ones.
        /// </summary>
        protected virtual void BuildWebException(List<object> list)
        {
            list.Add(Method);
            list.Add(UsedCurrentHost);
            list.Add(Url);
            list.Add(ItemStatus);
        }

        private void RecordCall(System.Exception e)
        {
            try
            {
                var list = new List<object>();
                if (e == null)
                {
                    if (IsGnoreApiRecored)
                    {
                        return;
                    }
                    BuildWebApiRecordLoggerInfoList(list);
                    Logger.Info.LogFast("webapi", new LoggerArgs(list.ToArray()));
                }
                else
                {
                    BuildWebException(list);
                    list.Add(e.Message);
                    Logger.Error.LogFast("webapi exception", new LoggerArgs(list.ToArray()));
                }
            }
            catch (System.Exception)
            {
                // The log must never fail a call.
            }
        }

        #endregion
    }
}
