namespace GARLEZO.Renders.Services.Emojis
{
    /// <summary>
    /// Image format of an emoji: Png or Gif.
    /// </summary>
    public enum EmojiType
    {
        Png,
        Gif
    }
}
