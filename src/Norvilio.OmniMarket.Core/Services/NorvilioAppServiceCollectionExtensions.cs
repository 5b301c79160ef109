using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Stores;

namespace Norvilio.OmniMarket.Services;

/// <summary>
/// 模块注册自己的状态、数据库、浏览器与任务服务。
/// </summary>
public static class NorvilioAppServiceCollectionExtensions
{
    /// <summary>
    /// 注册随应用启动的单例服务。
    /// </summary>
    public static IServiceCollection AddNorvilioService<TService>(this IServiceCollection services) where TService : class, INorvilioService
    {
        services.AddSingleton<TService>();
        services.AddSingleton<INorvilioService>(sp => sp.GetRequiredService<TService>());
        return services;
    }

    public static IServiceCollection AddNorvilioAppBrowserService<TAccount, TDbContext, TService>(this IServiceCollection services)
        where TAccount : AutomaAccount
        where TDbContext : AutomaDbContext<TAccount>
        where TService : AutomaBrowserService<TAccount, TDbContext>
    {
        services.AddSingleton<TService>();
        services.AddSingleton<AutomaBrowserService<TAccount, TDbContext>>(sp => sp.GetRequiredService<TService>());
        services.AddSingleton<AutomaBrowserService<TAccount>>(sp => sp.GetRequiredService<TService>());
        return services;
    }

    public static IServiceCollection AddNorvilioAppTaskManager<TAccount, TManager>(this IServiceCollection services)
        where TAccount : AutomaAccount
        where TManager : AutomaTaskManager<TAccount>
    {
        services.AddSingleton<TManager>();
        services.AddSingleton<AutomaTaskManager<TAccount>>(sp => sp.GetRequiredService<TManager>());
        return services;
    }

    public static IServiceCollection AddNorvilioAppState<TAccount, TState>(this IServiceCollection services)
        where TAccount : AutomaAccount
        where TState : AutomaState<TAccount>
    {
        services.AddSingleton<TState>();
        services.AddSingleton<AutomaState<TAccount>>(sp => sp.GetRequiredService<TState>());
        return services;
    }

    /// <summary>
    /// 模块的 SQLite 数据库：上下文工厂（单例）与上下文（作用域），第一次使用时建表。
    /// </summary>
    public static IServiceCollection AddNorvilioAppDbContext<TAccount, TDbContext>(this IServiceCollection services, string sqlitePath)
        where TAccount : AutomaAccount
        where TDbContext : AutomaDbContext<TAccount>
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sqlitePath))!);
        var options = new DbContextOptionsBuilder<TDbContext>().UseSqlite($"Data Source={sqlitePath}").Options;
        services.AddSingleton<IDbContextFactory<TDbContext>>(new AutomaDbContextFactory<TDbContext>(options));
        services.AddScoped(sp => sp.GetRequiredService<IDbContextFactory<TDbContext>>().CreateDbContext());
        services.AddScoped<AutomaDbContext<TAccount>>(sp => sp.GetRequiredService<TDbContext>());
        return services;
    }

    public static IServiceCollection AddNorvilioAppImViewService<TAccount>(this IServiceCollection services) where TAccount : AutomaAccount
    {
        services.AddScoped<AutomaImViewService<TAccount>>();
        return services;
    }

    public static IServiceCollection AddNorvilioAppDialogService<TAccount, TDialogService>(this IServiceCollection services)
        where TAccount : AutomaAccount
        where TDialogService : AutomaDialogService<TAccount>
    {
        services.AddScoped<AutomaDialogService<TAccount>, TDialogService>();
        return services;
    }
}
