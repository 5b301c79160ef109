/*
 * Saves and loads LinkedInSettings in local storage under the key "linkedin".
 */
namespace Norvilio.OmniMarket.LinkedIn.Services;

using Norvilio.Automation;
using Norvilio.Cloud.Components;
using Norvilio.OmniMarket.LinkedIn.Automation;

internal static class LinkedInLocalStorageExtensions
{
    public static ValueTask SetSettings(this ILocalStorage localStorage,LinkedInSettings settings)
    {
        return localStorage.SetAsync("linkedin",settings);
    }
    public static async ValueTask<LinkedInSettings> GetSettings(this ILocalStorage localStorage)
    {
        // A missing entry yields new settings with their defaults. A stored entry can still
        // contain null parameter objects, which Init repairs.
        return await localStorage.GetAsync<LinkedInSettings>("linkedin")?? new(); 
    }
}
