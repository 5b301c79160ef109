/*
 * Settings for a collection run. An instance lives inside LinkedInSettings.
 */
using System.Text.Json.Serialization;
using Norvilio.OmniMarket.Google.Automation;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class CollectParameters
{
    public string AccountId { get; set; } = null!;
    public HashSet<string>? AccountIds { get; set; }
    /// <summary>
    /// Seconds to wait between batches; the default is 0.
    /// </summary>
    public int IntervalSeconds { get; set; } = 0;
    /// <summary>
    /// System.Text.Json skips this property, so it never appears in the serialized settings.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string>? SearchUrls { get; set; }
    public GoogleSearchOptions? SearchOptions { get; set; } = new();
    public bool ScreeningRetryFaulted { get; set; }
    public bool ScreeningRetryCompleted { get; set; }
    public bool ScreeningAvatar { get; set; }
    public bool ScreeningLastActivity { get; set; }
}
