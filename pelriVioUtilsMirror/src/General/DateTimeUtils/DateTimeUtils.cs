/*
 * Converts between DateTime and whole milliseconds since 1970-01-01 UTC. For example, 1970-01-01
 * 00:00:01 UTC gives 1000.
 */
using System;

namespace pelriVio.UtilsMirror.General.DateTimeUtils
{
    public class DateTimeUtils
    {
        public static long ToUtcMsSince1970(DateTime dateTime)
        {
            // The value is converted to UTC first. The cast drops any fraction of a millisecond.
            return (long)(dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
        }

        public static DateTime FromUtcMsSince1970(long utcMsSince1970)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(utcMsSince1970);
        }
    }
}
