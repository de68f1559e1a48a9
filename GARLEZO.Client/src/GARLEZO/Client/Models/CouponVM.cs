using GARLEZO.Basic.ViewModels;
using System;
using System.Windows.Input;

namespace GARLEZO.Client.Models
{
    /// <summary>
    /// A coupon the user may claim, shown as a card of the waiting list. Checking the card
    /// (CheckMeCommand) raises CheckedMe, whose handler claims it; Enabled goes false once it is
    /// claimed.
    /// </summary>
    public class CouponVM : VmBase
    {
        private bool enabled;

        public CouponVM()
        {
            CheckMeCommand = new SimpleCommand(() => CheckedMe?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Raised when the user checks the card.
        /// </summary>
        public event EventHandler CheckedMe;

        /// <summary>
        /// The command a card's button binds to; it raises CheckedMe.
        /// </summary>
        public ICommand CheckMeCommand { get; }

        /// <summary>
        /// The id of the claimable coupon.
        /// </summary>
        public int Id { get; set; }

        public int Type { get; set; }

        public int Amount { get; set; }

        /// <summary>
        /// The least recharge the coupon needs, as text.
        /// </summary>
        public string MinChargeValue { get; set; }

        public long ValidDate { get; set; }

        public long ExpiryDate { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// True for a card of the packet's waiting list.
        /// </summary>
        public bool CardPacket { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { Set(ref enabled, value); }
        }
    }
}
