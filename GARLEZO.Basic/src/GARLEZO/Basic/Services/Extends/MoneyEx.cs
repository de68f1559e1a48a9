namespace GARLEZO.Basic.Services.Extends
{
    /// <summary>
    /// Amounts of the service are in hundredths of a yuan ("gross").
    /// </summary>
    public static class MoneyEx
    {
        /// <summary>
        /// The amount in yuan, with at most two decimals: 1250 gives "12.5".
        /// </summary>
        public static string GrossToFloatMoneyText(this long gross)
        {
            return (gross / 100m).ToString("0.##");
        }
    }
}
