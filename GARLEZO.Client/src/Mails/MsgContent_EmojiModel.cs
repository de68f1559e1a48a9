using System.Windows;

namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// 表情消息模型: the local emoji image, its size in the chat window and its name.
    /// </summary>
    public class MsgContent_EmojiModel : MsgContentModel
    {
        public string Filename { get; set; }

        public Size ShowSize { get; set; }

        public string Name { get; set; }
    }
}
