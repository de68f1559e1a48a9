namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// What a message of the multi-message box is about; it decides the buttons below it: a low
    /// balance offers recharge, a VIP running out offers the VIP site and customer service.
    /// </summary>
    public enum MsgType
    {
        Balance,
        Vips,
    }
}
