/*
 * Three timestamp kinds; Seconds is zero, so it is the default value.
 */
namespace Welrevel.Components.MudExtensions;

public enum TimestampType
{
    Seconds,
    Milliseconds,
    Date
}
