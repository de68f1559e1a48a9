/*
 * One promotion as returned by the promotion calls. Thresholds and gift amounts are ints, times
 * are raw longs, and status, type and pay method are int codes that nothing here maps to meanings.
 */
namespace GARLEZO.Renders.WebItems.PayInfos
{
    using System;

    public class PromotionModel
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int MinChargeAmount { get; set; }

        public int GiftAmount { get; set; }

        public int GiftRate { get; set; }

        public long RegisterTime { get; set; }

        public int Status { get; set; }

        public int Type { get; set; }

        public long ValidDate { get; set; }

        public long ExpiryDate { get; set; }

        public int PayMethod { get; set; }
    }
}
