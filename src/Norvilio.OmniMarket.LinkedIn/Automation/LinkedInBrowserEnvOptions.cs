/*
 * LinkedIn browser environment options, adding nothing to the base record.
 */
using Norvilio.Automation;
using Microsoft.AspNetCore.Components;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

public record LinkedInBrowserEnvOptions : AutomaBrowserEnvOptions
{
    public LinkedInBrowserEnvOptions()
    {
    }
}
