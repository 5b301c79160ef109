/*
 * Reads and writes the AppAuthInfo stored under the "auth" key of ILocalStorage.
 */
using Norvilio.Cloud.Components.Authorization;

namespace Norvilio.Cloud.Components;

public static class ILocalStorageExtensions
{
    public static async ValueTask<AppAuthInfo> GetAuthInfo(this ILocalStorage localStorage)
    {
        // A missing or null entry yields a new, empty AppAuthInfo rather than null.
        return await localStorage.GetAsync<AppAuthInfo>("auth") ?? new AppAuthInfo();
    }

    public static ValueTask SetAuthInfo(this ILocalStorage localStorage, AppAuthInfo auth)
    {
        return localStorage.SetAsync<AppAuthInfo>("auth", auth);
    }
}
