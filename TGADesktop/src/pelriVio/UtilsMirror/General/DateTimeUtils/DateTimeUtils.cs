/*
 * Converts between DateTime and milliseconds since 1970-01-01 UTC. Local and unspecified times are
 * first converted to UTC, and any fractional millisecond is truncated.
 */
using System;

namespace pelriVio.UtilsMirror.General.DateTimeUtils
{
    public class DateTimeUtils
    {
        public static long ToUtcMsSince1970(DateTime dateTime)
        {
            return (long)dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static DateTime FromUtcMsSince1970(long utcMsSince1970)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(utcMsSince1970);
        }
    }
}
