/*
 * Post content and attachment names, kept in LinkedInSettings.
 */
namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class PostParameters
{
    public string? Content { get; set; }

    public List<string>? Attacments { get; set; }
}
