namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// 链接消息模型, read from the message's JSON: the address, its title, and whether the user is
    /// asked before the browser opens it.
    /// </summary>
    public class MsgContent_LinkModel : MsgContentModel
    {
        public string Url { get; set; }

        public string Title { get; set; }

        public bool Ask { get; set; }
    }
}
