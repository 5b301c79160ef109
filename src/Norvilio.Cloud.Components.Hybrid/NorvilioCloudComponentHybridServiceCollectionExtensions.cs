/*
 * Registers the hybrid authorization services and either a file-based or a WebView-based
 * ILocalStorage.
 */
using Norvilio.Cloud.Components.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Norvilio.Cloud.Components;

public static class NorvilioCloudComponentHybridServiceCollectionExtensions
{
    public static IServiceCollection AddNorvilioHybridAuthorization(this IServiceCollection services)
    {
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();
        // TryAdd keeps any options registered before this call.
        services.TryAddSingleton<AuthStateServiceOptions>();
        services.AddSingleton<AuthState>();
        services.AddSingleton<AuthenticationStateProvider, HybridAuthenticationStateProvider>();
        services.AddSingleton<HybridAuthStateService>();
        // Both service types resolve to the same singleton, whose constructor casts the provider
        // registered above to HybridAuthenticationStateProvider.
        services.AddSingleton<AuthStateService>(sp => sp.GetRequiredService<HybridAuthStateService>());

        return services;
    }

    public static IServiceCollection AddNorvilioHybridFileSystemLocalStorage(this IServiceCollection services, string directory)
    {
        // The directory is created up front so the storage can write files into it.
        Directory.CreateDirectory(directory);
        services.AddSingleton<ILocalStorage>(new FileSystemLocalStorage(directory));
        return services;
    }

    public static IServiceCollection AddNorvilioHybridLocalStorage(this IServiceCollection services)
    {
        // TryAdd leaves an ILocalStorage registered earlier, such as the file-system one, in
        // place.
        services.TryAddSingleton<ILocalStorage, HybridLocalStorage>();
        return services;
    }
}
