namespace Norvilio.OmniMarket.Services;

/// <summary>
/// 随应用启动的服务。
/// </summary>
public interface INorvilioService
{
    Task StartAsync(CancellationToken cancellationToken);
}
