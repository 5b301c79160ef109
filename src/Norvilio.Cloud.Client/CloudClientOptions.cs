/*
 * Holds the service URL, app id and version used by CloudClient. AddNorvilioCloudClient runs the
 * configure callback once, at registration time, and registers the options and the client as
 * singletons.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Norvilio.Cloud.Client;

public class CloudClientOptions
{
    /// <summary>
    /// 服务地址，如 http://127.0.0.1:5080/api/v3。
    /// </summary>
    public string Url { get; set; } = string.Empty;

    public string? FaceRecognionUrl { get; set; }

    public Version? Version { get; set; }

    public int AppId { get; set; }
}

public static class NorvilioCloudClientServiceCollectionExtensions
{
    public static IServiceCollection AddNorvilioCloudClient(this IServiceCollection services, Action<CloudClientOptions> configure)
    {
        var options = new CloudClientOptions();
        configure(options);
        services.AddSingleton(options);
        // The client is built from the registered options, so one client and its token are shared
        // app-wide.
        services.AddSingleton<CloudClient>();
        return services;
    }
}
