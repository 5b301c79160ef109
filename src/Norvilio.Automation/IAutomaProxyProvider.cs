namespace Norvilio.Automation;

/// <summary>
/// 代理提供者，任务按代理Id取代理。
/// </summary>
public interface IAutomaProxyProvider
{
    /// <summary>
    /// 按Id获取代理，不存在时返回 null。
    /// </summary>
    AutomaProxyInfo? GetProxy(int id);
}
