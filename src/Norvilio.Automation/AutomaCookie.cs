namespace Norvilio.Automation;

/// <summary>
/// 浏览器 Cookie，字段与 DevTools 协议的 Network.Cookie 相同。
/// </summary>
public class AutomaCookie
{
    public string Name { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public string Domain { get; set; } = string.Empty;

    public string Path { get; set; } = "/";

    /// <summary>
    /// 过期时间（Unix 秒），-1 为会话 Cookie。
    /// </summary>
    public double Expires { get; set; } = -1;

    public bool HttpOnly { get; set; }

    public bool Secure { get; set; }
}
