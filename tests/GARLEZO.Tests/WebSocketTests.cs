using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class WebSocketTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public WebSocketTests(StandInService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Pushes a message to the test user's sockets; the clients' replies, one per socket.
        /// </summary>
        private JArray Push(string controller, string action, object data)
        {
            var body = JsonConvert.SerializeObject(new { username = "ws-user", controller, action, data });
            return (JArray)JObject.Parse(service.Post("stub/push", body))["data"];
        }

        [Fact]
        public void PushReachesItsActionAndAKillEndsTheClient()
        {
            var killed = 0;
            EventHandler onKilled = (s, e) => killed++;
            KillController.OtherLoginKilledThis += onKilled;
            TransferItemBase.IsUploadBuildHash = false;
            try
            {
                ControllerBasic.BeginClient(new Dictionary<string, string> { ["username"] = "ws-user", ["userid"] = "1", ["appversion"] = "1.0.0" });

                // Pushed again until the client has connected.
                var replies = Push("client_config", "upload.change", new { blockHash = true });
                for (var until = DateTime.Now.AddSeconds(20); replies.Count == 0 && DateTime.Now < until;)
                {
                    Thread.Sleep(200);
                    replies = Push("client_config", "upload.change", new { blockHash = true });
                }
                Assert.Equal(0, (int)replies.Single()["error"]);
                Assert.True(TransferItemBase.IsUploadBuildHash);

                replies = Push("kill", "WebSocket", null);
                Assert.Equal(1, killed);
                Assert.NotEqual(0, (int)replies.Single()["error"]);
                // A dropped socket is opened again after 3 s; a killed one stays closed.
                Thread.Sleep(5000);
                Assert.Empty(Push("kill", "WebSocket", null));
            }
            finally
            {
                KillController.OtherLoginKilledThis -= onKilled;
            }
        }
    }
}
