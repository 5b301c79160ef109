using Lantern.AsService;

namespace Microsoft.Extensions.DependencyInjection;

public static class BrowserSimulatorServiceCollectionExtensions
{
    /// <summary>注册键为 <paramref name="key"/> 的 <see cref="IBrowserSimulatorPool"/>，最多同时租出 <paramref name="size"/> 个</summary>
    public static IServiceCollection AddBrowserSimulatorPool(this IServiceCollection services, string key, int size, Action<BrowserSimulatorOptions> configure)
    {
        var options = new BrowserSimulatorOptions();
        configure(options);
        return services.AddKeyedSingleton<IBrowserSimulatorPool>(key, (provider, _) => new BrowserSimulatorPool(provider.GetRequiredService<IBrowserSimulatorManager>(), options, size));
    }
}
