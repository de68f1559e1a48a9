namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// The content type of a mail message as it is sent and received: a system line, text, an
    /// image URL, an emoji ("packet/emoji" key) or a link (JSON of a MsgContent_LinkModel).
    /// </summary>
    public enum MsgContentModelType
    {
        系统 = 0,
        文字 = 1,
        图片 = 2,
        表情 = 3,
        链接 = 4,
    }
}
