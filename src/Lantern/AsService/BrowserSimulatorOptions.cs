namespace Lantern.AsService;

/// <summary>
/// 浏览器模拟器窗口的选项：池的选项与单次租用的选项。
/// </summary>
public class BrowserSimulatorOptions
{
    public string? Title { get; set; }

    /// <summary>图标文件路径</summary>
    public string? IconPath { get; set; }

    /// <summary>界面语言，如 en-US</summary>
    public string? Language { get; set; }

    /// <summary>WebView2 用户数据目录</summary>
    public string? UserDataFolder { get; set; }

    public bool IsLanguageFromIp { get; set; }

    public bool IsTimezoneFromIp { get; set; }

    public double Width { get; set; } = 1280;

    public double Height { get; set; } = 800;

    public bool IsInPrivateMode { get; set; }

    public bool IsExclusiveUserDataFolderAccess { get; set; }

    public bool IsWebRtcHidden { get; set; }

    /// <summary>代理地址，如 http://127.0.0.1:8080 或 socks5://127.0.0.1:1080，为空时直连</summary>
    public string? Proxy { get; set; }

    public NewWindowHandling NewWindowHandling { get; set; }

    public BrowserSimulatorOptions Clone() => (BrowserSimulatorOptions)MemberwiseClone();
}

public enum WaitUntilState
{
    Load,
    DOMContentLoaded,
}

public class LoadOptions
{
    public WaitUntilState WaitUntil { get; set; } = WaitUntilState.Load;

    public CancellationToken CancellationToken { get; set; }

    /// <summary>为空时 30 秒</summary>
    public TimeSpan? Timeout { get; set; }
}

public class WaitForSelectorOptions
{
    public CancellationToken CancellationToken { get; set; }

    /// <summary>为空时 30 秒，超时抛出 <see cref="TimeoutException"/></summary>
    public TimeSpan? Timeout { get; set; }

    /// <summary>等待元素从页面移除</summary>
    public bool Detach { get; set; }
}

public class WaitForResponseOptions
{
    public CancellationToken CancellationToken { get; set; }

    /// <summary>为空时 30 秒</summary>
    public TimeSpan? Timeout { get; set; }
}

public class BrowserRequest(string url, string method)
{
    public string Url { get; } = url;

    public string Method { get; } = method;
}

public class BrowserResponse(BrowserRequest request, int status)
{
    public BrowserRequest Request { get; } = request;

    public string Url => Request.Url;

    public int Status { get; } = status;
}
