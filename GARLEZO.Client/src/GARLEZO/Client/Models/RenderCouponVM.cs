namespace GARLEZO.Client.Models
{
    /// <summary>
    /// One coupon of the user's packet. Amount, Balance and MinChargeValue are in hundredths of a
    /// yuan; EndTime is the expiry time stamp.
    /// </summary>
    public class RenderCouponVM
    {
        /// <summary>
        /// The owned-coupon id that activation, transfer and use send.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The coupon number shown on the card.
        /// </summary>
        public string CouponId { get; set; }

        public CouponType Type { get; set; }

        public RenderCardStatus Status { get; set; }

        public int Amount { get; set; }

        /// <summary>
        /// What is left of the amount.
        /// </summary>
        public int Balance { get; set; }

        public int Source { get; set; }

        public int VipLevel { get; set; }

        public int VipDays { get; set; }

        public int ActivateTransferCount { get; set; }

        public int TransferCount { get; set; }

        public int MinChargeValue { get; set; }

        public int TaskMode { get; set; }

        /// <summary>
        /// True when the coupon may not be given away.
        /// </summary>
        public bool DisabledTransfer { get; set; }

        public long EndTime { get; set; }
    }
}
