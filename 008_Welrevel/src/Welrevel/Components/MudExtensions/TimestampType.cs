namespace Welrevel.Components.MudExtensions;

public enum TimestampType
{
    Seconds,
    Millseconds
}
