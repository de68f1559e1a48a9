using System;

namespace GARLEZO.Basic.Services.Extends
{
    /// <summary>
    /// The service counts time in seconds since 1970-01-01 UTC.
    /// </summary>
    public static class DateTimeEx
    {
        private static readonly DateTime UnixBegin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Local or UTC time to the service's seconds.
        /// </summary>
        public static long GetServerTime(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixBegin).TotalSeconds;
        }

        /// <summary>
        /// The service's seconds to local time.
        /// </summary>
        public static DateTime GetDateTime(this long time)
        {
            return UnixBegin.AddSeconds(time).ToLocalTime();
        }

        /// <summary>
        /// Whether the seconds fall between 1970 and the year 9999, which GetDateTime can show.
        /// </summary>
        public static bool IsValidTimeStamp(this long time)
        {
            return time >= 0 && time <= 253402300799L;
        }

        public static string GetDateTimeText(this long time)
        {
            return time.GetDateTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string GetDateText(this long time)
        {
            return time.GetDateTime().ToString("yyyy-MM-dd");
        }
    }
}
