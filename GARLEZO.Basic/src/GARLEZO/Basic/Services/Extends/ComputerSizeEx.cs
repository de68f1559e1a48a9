using System;

namespace GARLEZO.Basic.Services.Extends
{
    /// <summary>
    /// Byte counts as short texts in 1024-based units, e.g. 1572864 gives "1.5MB".
    /// </summary>
    public static class ComputerSizeEx
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

        public static string ToShowSizeText(this double size)
        {
            int unit = 0;
            double value = Math.Abs(size);
            while (value >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return (size < 0 ? "-" : "") + value.ToString("0.##") + Units[unit];
        }

        public static string ToShowSizeText(this long size)
        {
            return ((double)size).ToShowSizeText();
        }

        /// <summary>
        /// The same text for a byte rate, as the transfer lists show it before "/s".
        /// </summary>
        public static string ToShowSizeText_b(this double size)
        {
            return size.ToShowSizeText();
        }
    }
}
