/*
 * Carries a message box's content, title and type, two long time values and an integer TimeSpan.
 */
using System;

namespace GARLEZO.Renders.Services.WebSockets
{
    public class MsgBoxShowModel
    {
        public string Content { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        public long Time { get; set; }
        public long Expire { get; set; }
        public int TimeSpan{ get; set; }
    }
}
