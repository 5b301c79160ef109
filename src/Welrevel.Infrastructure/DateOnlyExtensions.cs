/*
 * Adds a DateSpan to a DateOnly or DateTimeOffset by applying years, then months, then days, each
 * step working on the previous result.
 */
namespace Welrevel.Infrastructure;

public static class DateOnlyExtensions
{
    public static DateOnly Add(this DateOnly date, DateSpan dateSpan)
    {
        var value = date.AddYears(dateSpan.Years);
        value = value.AddMonths(dateSpan.Months);
        return value.AddDays(dateSpan.Days);
    }

    public static DateTimeOffset Add(this DateTimeOffset date, DateSpan dateSpan)
    {
        var value = date.AddYears(dateSpan.Years);
        value = value.AddMonths(dateSpan.Months);
        return value.AddDays(dateSpan.Days);
    }
}
