/*
 * Measures upload throughput to one server. Before start, it builds a random payload and restarts
 * a stopwatch. RewriteRequest writes the payload as the request body. The completion and error
 * handlers stop the stopwatch and fill SpeedResult. Speed is the byte count the server reports
 * divided by the whole elapsed time, so it includes connection setup and the response, not just
 * the upload. SpeedResult starts with IsSuccess false, so a test that never finishes reads as
 * failed.
 */
using System;
using System.Diagnostics;
using System.Net;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 服务器测速请求项
    /// </summary>
    internal class SpeedTestItem : ApiBasicItem<SpeedTestApiResult>
    {
        /// <summary>
        /// 默认测试数据大小（1MB）
        /// </summary>
        public const int DefaultTestDataSizeBytes = 1024 * 1024;

        private const string SpeedTestUrl = "api/v1/quavera/task/upload/test";

        private readonly int _testDataSizeBytes;
        private readonly Stopwatch _stopwatch;
        /// <summary>
        /// Filled in PreStart and read in RewriteRequest, so PreStart has to run before the request
        /// body is written.
        /// </summary>
        private byte[] _testData;

        /// <summary>
        /// 测速结果
        /// </summary>
        public SpeedTestResultModel SpeedResult { get; private set; }

        /// <summary>
        /// 服务器IP
        /// </summary>
        public string ServerIP { get; set; }

        /// <summary>
        /// 服务器端口
        /// </summary>
        public int ServerPort { get; set; }

        /// <summary>
        /// 数据中心ID
        /// </summary>
        public int DataCenterId { get; set; }

        /// <summary>
        /// ISP运营商
        /// </summary>
        public ISPCate ISP { get; set; }

        /// <summary>
        /// 服务器数据库ID
        /// </summary>
        public int ServerId { get; set; }

        /// <summary>
        /// 创建服务器测速请求
        /// </summary>
        /// <param name="ip">服务器IP</param>
        /// <param name="port">服务器端口</param>
        /// <param name="dataCenterId">数据中心ID</param>
        /// <param name="isp">ISP运营商</param>
        /// <param name="serverId">服务器数据库ID</param>
        /// <param name="testDataSizeBytes">测试数据大小（字节），默认1MB</param>
        public SpeedTestItem(string ip, int port, int dataCenterId, ISPCate isp, int serverId = 0, int testDataSizeBytes = DefaultTestDataSizeBytes)
        {
            ServerIP = ip;
            ServerPort = port;
            DataCenterId = dataCenterId;
            ISP = isp;
            ServerId = serverId;
            _testDataSizeBytes = testDataSizeBytes;
            _stopwatch = new Stopwatch();

            // 配置请求参数
            Url = SpeedTestUrl;
            // Each test targets the candidate's own IP and port over plain HTTP.
            Host = $"http://{ip}:{port}/";
            Method = "POST";

            // 设置请求超时为30秒
            RequestTimeout = 30000;

            // 忽略WebException，由我们直接处理超时等错误
            IsGnoreWebException = true;

            // 初始化测速结果
            InitSpeedResult();

            // 订阅事件
            Complated += OnComplated;
            Errored += OnErrored;
        }

        /// <summary>
        /// 初始化测速结果对象
        /// </summary>
        private void InitSpeedResult()
        {
            // The identity fields are copied here, once, after the constructor has assigned them.
            // Later changes to ServerIP or the other settable properties do not reach SpeedResult.
            SpeedResult = new SpeedTestResultModel
            {
                IP = ServerIP,
                Port = ServerPort,
                DataCenterId = DataCenterId,
                ISP = ISP,
                ServerId = ServerId,
                IsSuccess = false
            };
        }

        /// <summary>
        /// 应用开始前的预处理
        /// </summary>
        protected override void PreStart()
        {
            // 生成随机测试数据
            _testData = GenerateTestData(_testDataSizeBytes);

            // 启动计时器
            _stopwatch.Restart();
        }

        /// <summary>
        /// 重写请求构建，设置请求体
        /// </summary>
        protected override void RewriteRequest(HttpWebRequest request)
        {
            // 设置请求头
            request.ContentType = "application/octet-stream";
            // This must equal the number of bytes written to the stream below.
            request.ContentLength = _testData.Length;

            // 禁用keep-alive，每次测速都建立新连接
            request.KeepAlive = false;

            // 测量连接延迟（从获取请求流到开始写入的时间）
            var connectionStopwatch = Stopwatch.StartNew();

            // LatencyMs covers the GetRequestStream call, where the connection is opened; with
            // KeepAlive off, every test pays that cost.
            using (var stream = request.GetRequestStream())
            {
                SpeedResult.LatencyMs = (int)connectionStopwatch.ElapsedMilliseconds;
                stream.Write(_testData, 0, _testData.Length);
            }
        }

        /// <summary>
        /// 请求完成事件
        /// </summary>
        private void OnComplated(object sender, ApiEventArgs<SpeedTestApiResult> e)
        {
            _stopwatch.Stop();
            SpeedResult.TestDurationMs = _stopwatch.ElapsedMilliseconds;

            // Success needs both a parsed result and error code 0. BytesReceived is the count the
            // server reports, not the local payload size.
            if (Result != null && Result.error == 0)
            {
                SpeedResult.IsSuccess = true;
                SpeedResult.BytesReceived = Result.data;

                // 计算速度（MB/s）
                // 公式：速度 = 字节数 / (1024 * 1024) / 时间（秒）
                double seconds = SpeedResult.TestDurationMs / 1000.0;
                if (seconds > 0)
                {
                    // Example: 1,048,576 bytes in 2000 ms gives 1.0 / 2.0 = 0.5 MB/s. A zero
                    // duration leaves SpeedMBps at 0 while IsSuccess stays true.
                    SpeedResult.SpeedMBps = SpeedResult.BytesReceived / (1024.0 * 1024.0) / seconds;
                }
            }
            else
            {
                SpeedResult.ErrorMessage = Result?.errormsg ?? "Unknown error";
            }
        }

        /// <summary>
        /// 请求错误事件
        /// </summary>
        private void OnErrored(object sender, ApiEventArgs<SpeedTestApiResult> e)
        {
            _stopwatch.Stop();
            SpeedResult.TestDurationMs = _stopwatch.ElapsedMilliseconds;
            // Result may be null on an error, hence the fallback message. IsSuccess stays false
            // from InitSpeedResult.
            SpeedResult.ErrorMessage = Result?.errormsg ?? "Request failed";
        }

        /// <summary>
        /// 生成随机测试数据
        /// </summary>
        private byte[] GenerateTestData(int size)
        {
            // A size of 0 yields an empty body and a ContentLength of 0.
            var data = new byte[size];
            var random = new Random();
            random.NextBytes(data);
            return data;
        }
    }
}
