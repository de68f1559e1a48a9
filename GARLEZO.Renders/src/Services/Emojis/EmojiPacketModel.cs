/*
 * Describes an emoji packet by its description and its display sizes in the select panel and the
 * chat window.
 */
using System.Windows;

namespace GARLEZO.Renders.Services.Emojis
{
    public class EmojiPacketModel : EmojiBaseModel
    {
        public string Desc { get; set; }

        public Size SizeInSelectPanel { get; set; }
        public Size SizeInChatWnd { get; set; }
    }
}
