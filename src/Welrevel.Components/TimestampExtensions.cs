/*
 * Turns Unix timestamps, in seconds or milliseconds, into local-time strings, local DateTime
 * values or duration strings. The nullable overloads return null for null and otherwise delegate
 * to the non-nullable ones.
 */
namespace Welrevel.Components;

public static class TimestampExtensions
{
    public static string? ToUnixTimeMillisecondsLocalString(this long timestamp)
    {
        // FromUnixTimeMilliseconds throws ArgumentOutOfRangeException for values outside the years
        // 0001 to 9999.
        var dt = DateTimeOffset.FromUnixTimeMilliseconds(timestamp);
        dt = dt.ToLocalTime();
        // Uses a 24-hour clock and shows no offset, so the string does not say which local zone
        // was applied.
        return dt.ToString("yyyy-MM-dd HH:mm:ss");
    }
    
    public static string? ToUnixTimeSecondsLocalString(this long timestamp)
    {
        var dt = DateTimeOffset.FromUnixTimeSeconds(timestamp);
        dt = dt.ToLocalTime();
        return dt.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public static string? ToUnixTimeSecondsLocalString(this long? timestamp)
    {
        if (timestamp == null)
        {
            return null;
        }

        return timestamp.Value.ToUnixTimeSecondsLocalString();
    }

    public static string? ToUnixTimeSecondsTimeSpanString(this long? timestamp)
    {
        // Treats the value as a duration, not a point in time: 90061 seconds gives "1.01:01:01".
        return timestamp == null ? null : TimeSpan.FromSeconds(timestamp.Value).ToString();
    }

    public static DateTime? ToUnixTimeSecondsLocalDateTime(this long? timestamp)
    {
        return timestamp == null ? null : timestamp.Value.ToUnixTimeSecondsLocalDateTime();
    }

    public static DateTime ToUnixTimeSecondsLocalDateTime(this long timestamp)
    {
        // 253402300799 is the largest second count FromUnixTimeSeconds accepts. Larger values are
        // read as milliseconds and divided by 1000, with the fraction truncated.
        if (timestamp > 253402300799)
        {
            return DateTimeOffset.FromUnixTimeSeconds((long)(timestamp / 1000.0)).LocalDateTime;
        }

        return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
    }

    public static DateTime? ToUnixTimeMillisecondsLocalDateTime(this long? timestamp)
    {
        return timestamp == null ? null : timestamp.Value.ToUnixTimeMillisecondsLocalDateTime();
    }

    public static DateTime ToUnixTimeMillisecondsLocalDateTime(this long timestamp)
    {
        // Unlike the seconds version, this makes no magnitude check.
        return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
    }
}
