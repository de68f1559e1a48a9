using GARLEZO.Render.Shared.Models;
using GARLEZO.Render.Shared.Services.Extends;
using GARLEZO.RenderConfig.Commons;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The test plays the 3ds Max plugin: it connects to the two pipes that the render-config
    /// program creates and writes and reads framed EventModel JSON, as the plugin does.
    /// </summary>
    public class RenderPipeTests
    {
        [Fact]
        public void PluginMessagesReachTheHandlersAndTextRepliesReachThePlugin()
        {
            var id = Guid.NewGuid().ToString("N");
            var texts = new BlockingCollection<EventTextModel>();
            var msgs = new BlockingCollection<EventMsgModel>();
            EventHandler<EventTextModel> onText = (s, e) => texts.Add(e);
            EventHandler<EventMsgModel> onMsg = (s, e) => msgs.Add(e);
            RenderPipe.Current.ReceiveTextMsg += onText;
            RenderPipe.Current.ReceiveMsg += onMsg;
            try
            {
                RenderPipe.Current.WaitForConnection("Pictures", id);
                // As when the program exits before the plugin has connected: dropped, no throw.
                RenderPipe.Current.SendTextMsg("exit", "");

                using (var toApp = new NamedPipeClientStream(".", "Pictures.renderconfig_pipe_c2s_" + id, PipeDirection.Out))
                using (var fromApp = new NamedPipeClientStream(".", "Pictures.renderconfig_pipe_s2c_" + id, PipeDirection.In))
                {
                    toApp.Connect(5000);
                    fromApp.Connect(5000);

                    toApp.WriteMsg(JsonConvert.SerializeObject(new { EventName = "____", CacheTreeJson = "{\"P1\":\"status\",\"P2\":\"hode\"}" }));
                    var scene = new CacheTree();
                    scene.Add("main", "soft", "3ds Max 2020");
                    scene.Add("cama", "0-name", "PhysCamera001");
                    toApp.WriteMsg(JsonConvert.SerializeObject(new { EventName = "basics", CacheTreeJson = scene.ToJsonText() }));

                    Assert.True(texts.TryTake(out var text, 5000));
                    Assert.Equal("status", text.Arg.P1);
                    Assert.Equal("hode", text.Arg.P2);
                    Assert.True(msgs.TryTake(out var msg, 5000));
                    Assert.Equal("basics", msg.EventName);
                    Assert.Equal("3ds Max 2020", msg.Arg.GetValue("main", "soft"));
                    Assert.Equal("PhysCamera001", msg.Arg.GetValue("cama", "0-name"));

                    // A length prefix that arrives in two pieces still frames the message.
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { EventName = "split", CacheTreeJson = scene.ToJsonText() }));
                    var length = BitConverter.GetBytes(body.Length);
                    toApp.Write(length, 0, 2);
                    toApp.Flush();
                    Thread.Sleep(300);
                    toApp.Write(length, 2, 2);
                    toApp.Write(body, 0, body.Length);
                    Assert.True(msgs.TryTake(out msg, 5000));
                    Assert.Equal("split", msg.EventName);

                    RenderPipe.Current.SendTextMsg("node message", "Continue");
                    var read = Task.Run(() =>
                    {
                        byte[] sizebuf = null, buf = null;
                        return fromApp.ReadMsg(ref sizebuf, ref buf);
                    });
                    Assert.True(read.Wait(5000));
                    // The first frame the plugin gets is the reply: the early "exit" never went out.
                    var reply = JsonConvert.DeserializeAnonymousType(read.Result, new { EventName = "", CacheTreeJson = "" });
                    Assert.Equal("____", reply.EventName);
                    var pair = JsonConvert.DeserializeObject<Text2Model>(reply.CacheTreeJson);
                    Assert.Equal("node message", pair.P1);
                    Assert.Equal("Continue", pair.P2);
                }
            }
            finally
            {
                RenderPipe.Current.ReceiveTextMsg -= onText;
                RenderPipe.Current.ReceiveMsg -= onMsg;
            }
        }
    }
}
