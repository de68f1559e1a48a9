using GARLEZO.Render.Shared.Models;
using GARLEZO.Render.Shared.Services.Extends;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace GARLEZO.Tests
{
    /// <summary>
    /// Stand-in for the 3ds Max plugin's side of the render-config program's named pipes, not the
    /// plugin: it connects to the two pipes of an id as the plugin does, writes messages and text
    /// messages (framed EventModel JSON) and reads the program's replies.
    /// </summary>
    public sealed class MaxPluginPeer : IDisposable
    {
        private const string TextEvent = "____";
        private readonly NamedPipeClientStream toApp;
        private readonly NamedPipeClientStream fromApp;
        private byte[] sizebuf;
        private byte[] buf;

        public MaxPluginPeer(string soft, string id)
        {
            toApp = new NamedPipeClientStream(".", soft + ".renderconfig_pipe_c2s_" + id, PipeDirection.Out);
            fromApp = new NamedPipeClientStream(".", soft + ".renderconfig_pipe_s2c_" + id, PipeDirection.In);
            toApp.Connect(5000);
            fromApp.Connect(5000);
        }

        public void Send(string eventName, ICacheTree tree) => Write(eventName, tree.ToJsonText());

        public void SendText(string eventName, string text) =>
            Write(TextEvent, JsonConvert.SerializeObject(new Text2Model { P1 = eventName, P2 = text }));

        private void Write(string eventName, string content) =>
            toApp.WriteMsg(JsonConvert.SerializeObject(new { EventName = eventName, CacheTreeJson = content }));

        /// <summary>
        /// The next frame from the program: its event name and content; a text message comes as
        /// its own event name (P1) with P2 as content. Null when nothing came within the time.
        /// </summary>
        public Tuple<string, string> Read(int timeoutMs = 5000)
        {
            var read = Task.Run(() => fromApp.ReadMsg(ref sizebuf, ref buf));
            if (!read.Wait(timeoutMs) || read.Result == "")
                return null;
            var frame = JsonConvert.DeserializeAnonymousType(read.Result, new { EventName = "", CacheTreeJson = "" });
            if (frame.EventName == TextEvent)
            {
                var text = JsonConvert.DeserializeObject<Text2Model>(frame.CacheTreeJson);
                return Tuple.Create(text.P1, text.P2);
            }
            return Tuple.Create(frame.EventName, frame.CacheTreeJson);
        }

        public void Dispose()
        {
            toApp.Dispose();
            fromApp.Dispose();
        }
    }
}
