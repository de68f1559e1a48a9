namespace GARLEZO.Client.Models
{
    /// <summary>
    /// The coupon Type of the coupon lists, as the user center casts it: 1 is a money coupon that
    /// is turned into balance at once, 3 the VIP card and 4 the render card (the same numbers the
    /// recharge page reads from the rewards of a charge gift).
    /// </summary>
    public enum CouponType
    {
        Money = 1,
        Vip = 3,
        RenderCard = 4,
    }
}
