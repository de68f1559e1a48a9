namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// 图片错误消息模型: an image that cannot be shown, with the reason.
    /// </summary>
    public class MsgContent_ImageErrorModel : MsgContentModel
    {
        public string ErrorInfo { get; set; }
    }
}
