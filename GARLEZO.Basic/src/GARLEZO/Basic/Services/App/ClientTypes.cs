namespace GARLEZO.Basic.Services.App
{
    /// <summary>
    /// Client types of the service beside the two of this suite (ClientType).
    /// </summary>
    public static class ClientTypes
    {
        /// <summary>
        /// The pay-only client; neither client of this suite reports it.
        /// </summary>
        public const int MiniPayPay = 2;
    }
}
