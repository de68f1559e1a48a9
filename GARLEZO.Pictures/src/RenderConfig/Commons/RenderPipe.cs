using GARLEZO.Render.Shared.Models;
using GARLEZO.Render.Shared.Services.Configs;
using GARLEZO.Render.Shared.Services.Extends;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Threading;

namespace GARLEZO.RenderConfig.Commons
{
    /// <summary>
    /// Named-pipe link between this program and the 3ds Max plugin that started it. This program is
    /// the server: it creates both pipes, "&lt;soft&gt;.renderconfig_pipe_c2s_&lt;id&gt;" (plugin to
    /// here, read) and "&lt;soft&gt;.renderconfig_pipe_s2c_&lt;id&gt;" (here to plugin, written). Every
    /// message is one NamedPipeStreamEx frame holding an EventModel JSON; a text message has the
    /// event name ConstText.TextEvent and a Text2Model JSON (P1 event, P2 text) as its content.
    /// </summary>
    public class RenderPipe
    {
        private static RenderPipe _cur = null;

        public static RenderPipe Current
        {
            get
            {
                if (_cur == null)
                {
                    _cur = new RenderPipe();
                }
                return _cur;
            }
        }

        private NamedPipeServerStream s2cPipe;
        private readonly object writeLock = new object();

        /// <summary>
        /// Raised on the pipe thread for every message from the plugin; the End events follow once
        /// all handlers have returned.
        /// </summary>
        public event EventHandler<EventMsgModel> ReceiveMsg;
        public event EventHandler<EventMsgModel> ReceiveMsgEnd;
        public event EventHandler<EventTextModel> ReceiveTextMsg;
        public event EventHandler<EventTextModel> ReceiveTextMsgEnd;
        public event EventHandler<EventMsgModel> SendMsg;
        public event EventHandler<EventTextModel> SendText;

        /// <summary>
        /// Creates both pipes and returns at once; a background thread waits for the plugin to
        /// connect and then reads its messages until the pipe closes.
        /// </summary>
        public void WaitForConnection(string soft, string id)
        {
            var c2s = new NamedPipeServerStream(string.Format(ConstText.Client2ServerTextFormat, soft, id), PipeDirection.In);
            var s2c = new NamedPipeServerStream(string.Format(ConstText.Server2ClientTextFormat, soft, id), PipeDirection.Out);
            s2cPipe = s2c;
            new Thread(() => ReceiveLoop(c2s, s2c)) { IsBackground = true }.Start();
        }

        private void ReceiveLoop(NamedPipeServerStream c2s, NamedPipeServerStream s2c)
        {
            c2s.WaitForConnection();
            s2c.WaitForConnection();
            byte[] sizebuf = null;
            byte[] buf = null;
            while (true)
            {
                var text = c2s.ReadMsg(ref sizebuf, ref buf);
                // A message is never empty, so "" means the pipe was closed or broke.
                if (text == "")
                    break;
                var model = JsonConvert.DeserializeObject<EventModel>(text);
                if (model.EventName == ConstText.TextEvent)
                    RaiseReceiveText(model.EventName, JsonConvert.DeserializeObject<Text2Model>(model.CacheTreeJson));
                else
                    RaiseReceiveMsg(model.EventName, CacheTree.LoadFromJsonText(model.CacheTreeJson));
            }
        }

        private void RaiseReceiveMsg(string eventName, ICacheTree tree)
        {
            var e = new EventMsgModel() { EventName = eventName, Arg = tree };
            ReceiveMsg?.Invoke(this, e);
            ReceiveMsgEnd?.Invoke(this, e);
        }

        private void RaiseReceiveText(string eventName, Text2Model text)
        {
            var e = new EventTextModel() { EventName = eventName, Arg = text };
            ReceiveTextMsg?.Invoke(this, e);
            ReceiveTextMsgEnd?.Invoke(this, e);
        }

        /// <summary>
        /// Sends event name and text to the plugin. Before the plugin has connected, or after it
        /// has gone, the write fails quietly (WriteMsg returns the error instead of throwing).
        /// </summary>
        public void SendTextMsg(string eventName, string text)
        {
            var e = new EventTextModel()
            {
                EventName = ConstText.TextEvent,
                Arg = new Text2Model() { P1 = eventName, P2 = text },
            };
            SendText?.Invoke(this, e);
            Write(e.EventName, JsonConvert.SerializeObject(e.Arg));
        }

        /// <summary>
        /// Sends a CacheTree message to the plugin; fails quietly like SendTextMsg.
        /// </summary>
        public void Send(string eventName, ICacheTree tree)
        {
            SendMsg?.Invoke(this, new EventMsgModel() { EventName = eventName, Arg = tree });
            Write(eventName, tree.ToJsonText());
        }

        private void Write(string eventName, string content)
        {
            var msg = JsonConvert.SerializeObject(new EventModel() { EventName = eventName, CacheTreeJson = content });
            lock (writeLock)
            {
                s2cPipe.WriteMsg(msg);
            }
        }

        /// <summary>
        /// Manual send from the debug window: isSend false acts as if the plugin had sent it;
        /// isMsg false sends content as text, otherwise content is CacheTree JSON.
        /// </summary>
        public void VSend(bool isSend, bool isMsg, string eventName, string content)
        {
            if (isSend)
            {
                if (isMsg)
                    Send(eventName, CacheTree.LoadFromJsonText(content));
                else
                    SendTextMsg(eventName, content);
            }
            else
            {
                if (isMsg)
                    RaiseReceiveMsg(eventName, CacheTree.LoadFromJsonText(content));
                else
                    RaiseReceiveText(ConstText.TextEvent, new Text2Model() { P1 = eventName, P2 = content });
            }
        }
    }
}
