/*
 * Converts between DateTime and Unix epoch milliseconds, going through UTC on the way in and
 * handing back local time.
 */
using System;

namespace Zensalor.Core;

public static class DateTimeUtility
{
    public static long GetUnixTimestamp(DateTime dateTime)
    {
        return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeMilliseconds();
    }

    public static DateTime GetLocalTime(long unixTimestamp)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(unixTimestamp).DateTime.ToLocalTime();
    }
}
