namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// One user who registered through the user's referral link, as the referral list shows it.
    /// </summary>
    public class RCodeUserVM
    {
        public string Username { get; set; }

        /// <summary>
        /// Registration time, as text.
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// The referee's recharges of the gift period, as money text.
        /// </summary>
        public string GetRecharges { get; set; }

        public long refereetotaldouble11days { get; set; }
    }
}
