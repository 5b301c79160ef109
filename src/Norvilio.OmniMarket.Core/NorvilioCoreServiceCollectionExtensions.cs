using Lantern;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MudBlazor.Services;
using Norvilio.Automation;
using Norvilio.Cloud.Components;
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket.Services;
using Norvilio.OmniMarket.States;

namespace Norvilio.OmniMarket;

public static class NorvilioCoreServiceCollectionExtensions
{
    /// <summary>
    /// 注册界面、状态、本地存储与认证（保存的登录在应用启动后由主窗口工厂恢复）。
    /// </summary>
    public static IServiceCollection AddNorvilio(this IServiceCollection services, NorvilioUIOptions config)
    {
        services.AddMudServices();
        services.AddActionDispatcher();
        services.AddSingleton(config);
        AutomaAccount.DataFolder = config.UserDataFolder!;
        services.AddNorvilioHybridFileSystemLocalStorage(config.UserDataFolder!);
        services.AddNorvilioHybridAuthorization();
        services.AddSingleton(sp => sp.GetRequiredService<ILocalStorage>().GetAsync<AppState>("app").AsTask().Result ?? new AppState());
        return services;
    }

    /// <summary>
    /// 注册任务使用的代理提供者（代理列表来自 <see cref="AppState.Proxies"/>）。
    /// </summary>
    public static IServiceCollection AddNorvilioProxyServer(this IServiceCollection services, string userDataPath)
    {
        services.AddSingleton<IAutomaProxyProvider, AppProxyProvider>();
        return services;
    }

    /// <summary>
    /// 从本地存储恢复登录（"auth"），主窗口创建后在应用启动时调用。
    /// </summary>
    public static async Task RestoreSessionAsync(this IServiceProvider services)
    {
        var auth = await services.GetRequiredService<ILocalStorage>().GetAuthInfo();
        // 让登录失败与注销能清除已保存的 Token
        services.GetRequiredService<AuthState>().Auth = auth;
        if (!string.IsNullOrEmpty(auth.AccessToken))
        {
            await services.GetRequiredService<HybridAuthStateService>().SignInAsync(auth);
        }
    }

    /// <summary>
    /// 启动模块注册的服务（<see cref="INorvilioService"/>），在应用启动时调用。
    /// </summary>
    public static async Task StartNorvilioServicesAsync(this IServiceProvider services)
    {
        foreach (var service in services.GetServices<INorvilioService>())
        {
            try
            {
                await service.StartAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                services.GetRequiredService<ILoggerFactory>().CreateLogger(service.GetType()).LogError(ex, "服务启动失败");
            }
        }
    }

    private sealed class AppProxyProvider(AppState state) : IAutomaProxyProvider
    {
        public AutomaProxyInfo? GetProxy(int id) => state.Proxies.FirstOrDefault(x => x.Id == id);
    }
}
