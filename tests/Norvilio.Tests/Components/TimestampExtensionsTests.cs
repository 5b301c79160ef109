/*
 * Round-trips one local time through Unix seconds and milliseconds with the timestamp extensions,
 * and also checks null input and duration formatting.
 */
using Welrevel.Components;

namespace Norvilio.Tests.Components;

public class TimestampExtensionsTests
{
    [Fact]
    public void ConvertsUnixSecondsAndMillisecondsToLocalTime()
    {
        var local = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
        var seconds = new DateTimeOffset(local).ToUnixTimeSeconds();
        Assert.Equal("2024-05-06 07:08:09", seconds.ToUnixTimeSecondsLocalString());
        Assert.Equal("2024-05-06 07:08:09", (seconds * 1000).ToUnixTimeMillisecondsLocalString());
        Assert.Equal(local, ((long?)seconds).ToUnixTimeSecondsLocalDateTime());
        // Here the seconds method is given a millisecond value and still returns the same local
        // time.
        Assert.Equal(local, (seconds * 1000).ToUnixTimeSecondsLocalDateTime());
        Assert.Equal(local, ((long?)seconds * 1000).ToUnixTimeMillisecondsLocalDateTime());
        Assert.Null(((long?)null).ToUnixTimeSecondsLocalString());
        // Read as a duration rather than an instant: 90 seconds prints as one minute thirty.
        Assert.Equal("00:01:30", ((long?)90).ToUnixTimeSecondsTimeSpanString());
    }
}
