/*
 * Gives emoji items and packets a shared Key and display Name.
 */
namespace GARLEZO.Renders.Services.Emojis
{
    public class EmojiBaseModel
    {
        /// <summary>
        /// 表情寄id
        /// </summary>
        public string Key { get; set; }
        public string Name { get; set; }

    }
}
