namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// Display state of a message bubble: shown, still being sent ("…"), or failed ("!").
    /// </summary>
    public enum MsgStatus
    {
        Normal,
        Sending,
        Errored,
    }
}
