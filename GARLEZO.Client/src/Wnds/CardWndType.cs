namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// What a VIP card or render card window shows: the question before activating or giving
    /// away a card, or the outcome of either.
    /// </summary>
    public enum CardWndType
    {
        DoActive,
        ActiveFailed,
        /// <summary>
        /// The card cannot be activated now (a render card is already in use, or the VIP level
        /// does not allow it).
        /// </summary>
        ActiveFailed2,
        ActiveFailed3,
        ToTranfer,
        TranferSuccess,
        /// <summary>
        /// Given away to a phone number that has no account yet.
        /// </summary>
        TranferSuccess2,
        TranferFailed,
        TranferFailed2,
        /// <summary>
        /// Shows the caller's own title and text.
        /// </summary>
        CustomShow,
    }
}
