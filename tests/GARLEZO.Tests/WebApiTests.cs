using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class WebApiTests
    {
        public class SendModel
        {
            public string Name { get; set; }
            public List<int> Ids { get; set; }
        }

        [Fact]
        public async Task JsonItemSendsBodyQueryAndDefaultsToItsHost()
        {
            using (var server = new RecordingServer((r, resp) => @"{""error"":0,""errormsg"":"""",""data"":42}"))
            {
                ApiBasic.BuilderDefaultQueryFunc = () => new Dictionary<string, string> { ["_u_"] = "7", ["k"] = "default" };
                ApiBasic.BuilderDefaultHeadersFunc = () => new Dictionary<string, string> { ["x-client-type"] = "0" };
                try
                {
                    var item = new ApiBasicItemJson<int, SendModel> { Host = server.Host, Url = "/api/v1/echo", SendData = new SendModel { Name = "名字 a&b", Ids = new List<int> { 1, 2 } } };
                    item.QueryParamters["k"] = "v w";
                    item.QueryParamters["id"] = new List<long> { 3, 4 };

                    var result = await item.StartAsync();

                    Assert.Equal(42, result.Data);
                    server.Requests.TryDequeue(out var request);
                    Assert.Equal("POST", request.Method);
                    Assert.Equal("/api/v1/echo", request.Url.AbsolutePath);
                    Assert.Equal("?k=v+w&id=3&id=4&_u_=7", request.Url.Query);
                    Assert.StartsWith("application/json", request.Headers["Content-Type"]);
                    Assert.Equal("0", request.Headers["x-client-type"]);
                    var body = JObject.Parse(request.Body);
                    Assert.Equal("名字 a&b", (string)body["Name"]);
                    Assert.Equal(new[] { 1, 2 }, body["Ids"].Select(m => (int)m));
                }
                finally
                {
                    ApiBasic.BuilderDefaultQueryFunc = null;
                    ApiBasic.BuilderDefaultHeadersFunc = null;
                }
            }
        }

        [Fact]
        public async Task SessionCookieOfAReplyGoesWithLaterCalls()
        {
            using (var server = new RecordingServer((r, resp) =>
            {
                if (r.Url.AbsolutePath == "/login")
                {
                    resp.Headers.Add("Set-Cookie", "Session=abc123; Path=/");
                }
                return @"{""error"":0}";
            }))
            {
                await new ApiBasicItemSimple { Host = server.Host, Url = "login" }.StartAsync();
                await new ApiBasicItemSimple { Host = server.Host, Url = "next" }.StartAsync();
                await new ApiBasicItemSimple { Host = server.Host, Url = "register", UsedCookie = false }.StartAsync();

                var requests = server.Requests.ToArray();
                Assert.Equal("Session=abc123;", ApiBasic.Cookies);
                Assert.Equal("Session=abc123", requests[1].Headers["Cookie"]);
                Assert.Null(requests[2].Headers["Cookie"]);
            }
        }

        [Fact]
        public async Task ErrorCodeRaisesErroredWithTheServerText()
        {
            using (var server = new RecordingServer((r, resp) => @"{""error"":8,""errormsg"":""task not exists""}"))
            {
                var item = new ApiBasicItemResultData<string> { Host = server.Host, Url = "api/v1/task/get" };
                var events = new List<string>();
                item.Complated += (s, e) => events.Add("complated");
                item.Errored += (s, e) => events.Add("errored:" + e.ResultData.GetErrorMsg() + ":" + e.ResultData.Code);
                item.Exception += (s, e) => events.Add("exception");

                var result = await item.StartAsync();

                Assert.Equal(new[] { "errored:task not exists:8" }, events);
                Assert.False(result.IsSuccess());
                Assert.Same(result, item.Result);
            }
        }

        [Fact]
        public async Task RefusedConnectionRaisesExceptionAndStartAsyncGivesNull()
        {
            var item = new ApiBasicItemSimple { Host = "http://127.0.0.1:" + StandInService.FreePort() + "/", Url = "api/v1/x" };
            Exception error = null;
            item.Exception += (s, e) => error = e.Exception;
            item.Complated += (s, e) => Assert.Fail("nothing listens");

            var result = await item.StartAsync();

            Assert.Null(result);
            Assert.Equal(WebExceptionStatus.ConnectFailure, Assert.IsType<WebException>(error).Status);
        }

        [Fact]
        public async Task HandlerRestartSendsTheCallAgainAndStopGivesUp()
        {
            using (var server = new RecordingServer((r, resp) => @"{""error"":74}"))
            {
                var item = new ApiBasicItemSimple { Host = server.Host, Url = "busy" };
                var restarts = new List<int>();
                bool gaveUp = false;
                item.Errored += (s, e) =>
                {
                    if (restarts.Count < 2)
                    {
                        throw new RestartCallException();
                    }
                    throw new StopCallException();
                };
                item.Restart += (s, count) => restarts.Add(count);
                item.GiveUpCaller += (s, e) => gaveUp = true;

                await item.StartAsync();

                Assert.Equal(new[] { 1, 2 }, restarts);
                Assert.True(gaveUp);
                Assert.Equal(3, server.Requests.Count);
            }
        }

        [Fact]
        public async Task NotFoundIsAnExceptionUnlessIgnored()
        {
            using (var server = new RecordingServer((r, resp) => { resp.StatusCode = 404; return "missing"; }))
            {
                var events = new List<string>();
                var ignored = new ApiBasicItemResultData<string> { Host = server.Host, Url = "/upload_await_list.json", IsGnore404 = true };
                ignored.Complated += (s, e) => events.Add("complated");
                ignored.Exception += (s, e) => events.Add("ignored exception");
                var plain = new ApiBasicItemResultData<string> { Host = server.Host, Url = "/upload_await_list.json" };
                plain.Exception += (s, e) => events.Add("exception " + (int)((HttpWebResponse)((WebException)e.Exception).Response).StatusCode);

                await ignored.StartAsync();
                await plain.StartAsync();

                Assert.Equal(new[] { "exception 404" }, events);
            }
        }

        [Fact]
        public async Task TimeoutIsRetriedWhenCancelledThenReported()
        {
            using (var server = new RecordingServer((r, resp) => { System.Threading.Thread.Sleep(1500); return @"{""error"":0}"; }))
            {
                var item = new ApiBasicItemSimple { Host = server.Host, Url = "slow", RequestTimeout = 300, UsedTimeoutZoom = false };
                int timeouts = 0;
                Exception error = null;
                item.Timeout += (s, e) => e.Cancel = ++timeouts < 2;
                item.Exception += (s, e) => error = e.Exception;

                var result = await item.StartAsync();

                Assert.Null(result);
                Assert.Equal(2, timeouts);
                Assert.Equal(1, item.TimeoutRestartCount);
                Assert.IsType<WebException>(error);
            }
        }
    }
}
