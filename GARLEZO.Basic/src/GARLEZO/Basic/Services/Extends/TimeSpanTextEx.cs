using System;

namespace GARLEZO.Basic.Services.Extends
{
    public static class TimeSpanTextEx
    {
        /// <summary>
        /// Seconds shared by divisor parts (e.g. thread seconds of a render by its thread count)
        /// as "h:mm:ss"; the hours run past 24. A divisor below 1 counts as 1.
        /// </summary>
        public static string ToTimeSpanText_FromS(this long seconds, int divisor)
        {
            var span = TimeSpan.FromSeconds(seconds / Math.Max(divisor, 1));
            return $"{(long)span.TotalHours}:{span.Minutes:D2}:{span.Seconds:D2}";
        }
    }
}
