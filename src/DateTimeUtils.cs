using System;

namespace Meflib
{
    public static class DateTimeUtils
    {
        // According to MEF specification
        public static DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// One microsecond is 10 ticks, so 1000000 gives Epoch plus one second.
        /// </summary>
        public static DateTime FromUnixTimestampMicroseconds(long microseconds) =>
            Epoch + new TimeSpan(microseconds * TimeSpan.TicksPerMicrosecond);

        /// <summary>
        /// Whole ticks, 10 to the microsecond, so a round trip through
        /// FromUnixTimestampMicroseconds gives the value back exactly.
        /// </summary>
        public static long ToUnixTimeStampMicroseconds(DateTime time) =>
            (time - Epoch).Ticks / TimeSpan.TicksPerMicrosecond;
    }
}
