/*
 * Registers the social aggregation feature under an Aggregation folder inside the user data path,
 * and creates that folder at registration time. The state is a singleton, while the SQLite context
 * and the browser factory are scoped. One AggregationBrowserService instance is shared as itself,
 * as INorvilioService and as IEmbedBrowserProvider.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.OmniMarket.Aggregation.Services;
using Norvilio.OmniMarket.Services;
using Norvilio.OmniMarket.Windows;

namespace Norvilio.OmniMarket.Aggregation;

public static class NorvilioAggregationServiceCollectionExtensions
{
    /// <summary>
    /// 社媒聚合：数据与会话浏览器在 &lt;userDataPath&gt;/Aggregation 下。
    /// </summary>
    public static IServiceCollection AddNorvilioAggregation(this IServiceCollection services, string userDataPath)
    {
        var path = Path.Combine(userDataPath, "Aggregation");
        Directory.CreateDirectory(path);

        services.AddSingleton<AggregationState>();
        services.AddDbContext<AggregationDbContext>(options => options.UseSqlite($"Data Source={Path.Combine(path, "aggregation.sqlite")}"));
        services.AddScoped<AggregationBrowserFactory>();
        // ActivatorUtilities passes the folder path as the string argument that the container
        // cannot resolve, and fills the other constructor parameters from the container.
        services.AddSingleton(sp => ActivatorUtilities.CreateInstance<AggregationBrowserService>(sp, path));
        services.AddSingleton<INorvilioService>(sp => sp.GetRequiredService<AggregationBrowserService>());
        services.AddSingleton<IEmbedBrowserProvider>(sp => sp.GetRequiredService<AggregationBrowserService>());
        return services;
    }
}
