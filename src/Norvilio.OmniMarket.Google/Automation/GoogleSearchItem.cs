/*
 * A plain data holder with a nullable title, summary, link and tag array, plus an untyped
 * UserState object.
 */
namespace Norvilio.OmniMarket.Google.Automation;

public class GoogleSearchItem
{
    public object? UserState { get; set; }
    public string? Title { get; set; }
    public string? Summary { get; set; }
    public string? Link { get; set; }
    public string[]? Tags { get; set; }
}
