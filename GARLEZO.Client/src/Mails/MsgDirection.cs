namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// Who wrote a message of a mail (MsgItemModel.Direction).
    /// </summary>
    public enum MsgDirection
    {
        /// <summary>
        /// The user; shown on the right.
        /// </summary>
        customer = 0,
    }
}
