using System;
using System.Collections.Generic;
using System.Windows;

namespace GARLEZO.Basic.Models.ShowMsg
{
    /// <summary>
    /// A message box or notification that System.MsgBoxEx hands to the client's show actions.
    /// </summary>
    public class MsgBoxModel
    {
        /// <summary>
        /// Who raised the message.
        /// </summary>
        public object Sender { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public BoxCategory Cate { get; set; }

        /// <summary>
        /// Index in HandlerList of the button run by a timeout or by closing the box.
        /// </summary>
        public int DefaultHandler { get; set; }

        /// <summary>
        /// Positive: the default button runs when it has passed; negative: the default button is
        /// enabled when it has passed; zero: no countdown.
        /// </summary>
        public TimeSpan Delay { get; set; }

        public List<MsgHandler> HandlerList { get; set; }

        /// <summary>
        /// A second message with the same id is not shown while the first is open.
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Extra text runs after Content, each with its own color, size or link.
        /// </summary>
        public List<ContentExModel> ContentEx { get; set; }

        public bool HideClose { get; set; }

        public Thickness? CustomMargin { get; set; }

        /// <summary>
        /// Elements shown above the text.
        /// </summary>
        public List<UIElement> TopElementList { get; set; }
    }
}
