/*
 * Holds one emoji item, which adds its EmojiType to the shared key and name, and a view model that
 * pairs that item with its file path and short name.
 */
using System;

namespace GARLEZO.Renders.Services.Emojis
{
    public class EmojiItemModel: EmojiBaseModel
    {
        /// <summary>
        /// 动态格式
        /// </summary>
        public EmojiType Type { get; set; }
    }

    public class EmojiItemVM
    {
        /// <summary>
        /// /emoji/emojoi_wqb/1.jpg
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// emoji_wqb/1.jpg
        /// </summary>
        public string Name { get; set; }


        public EmojiItemModel Item { get; set; }
    }
}
