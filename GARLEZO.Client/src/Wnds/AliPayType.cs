namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// What the Alipay window pays for: a recharge of the balance (the default) or the 96-hour
    /// render pack.
    /// </summary>
    public enum AliPayType
    {
        Trade,
        BuyRender96Time,
    }
}
