namespace Norvilio.Automation;

/// <summary>
/// 代理信息。
/// </summary>
public class AutomaProxyInfo
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 代理地址，如 http://127.0.0.1:8080 或 socks5://127.0.0.1:1080。
    /// </summary>
    public string Address { get; set; } = string.Empty;
}
