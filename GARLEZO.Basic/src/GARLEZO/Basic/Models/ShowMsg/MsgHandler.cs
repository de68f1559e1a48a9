using System;

namespace GARLEZO.Basic.Models.ShowMsg
{
    /// <summary>
    /// A button of a message box and what it runs.
    /// </summary>
    public class MsgHandler
    {
        public string Title { get; set; }

        public Action Handler { get; set; }

        public string Tooltip { get; set; }

        public MsgBoxButtonCategory Category { get; set; }

        /// <summary>
        /// The box stays open after the button runs.
        /// </summary>
        public bool NotCloseWnd { get; set; }

        public MsgHandler(string title, Action handler = null, string tooltip = null)
        {
            Title = title;
            Handler = handler;
            Tooltip = tooltip;
        }
    }
}
