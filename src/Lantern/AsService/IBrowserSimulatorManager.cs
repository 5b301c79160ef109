namespace Lantern.AsService;

/// <summary>
/// 创建浏览器模拟器：每个模拟器是一个承载 CoreWebView2 的 <see cref="BrowserWindow"/>。
/// </summary>
public interface IBrowserSimulatorManager
{
    /// <summary>创建窗口并等待 WebView 就绪；窗口不显示，需要时调用 Window.Show()</summary>
    Task<BrowserSimulator> CreateAsync(BrowserSimulatorOptions options, CancellationToken cancellationToken = default);
}

/// <summary>
/// 按键注册的浏览器池：同时租出的模拟器不超过池的大小，租用者关闭窗口即归还。
/// </summary>
public interface IBrowserSimulatorPool
{
    Task<BrowserSimulator> RentAsync(CancellationToken cancellationToken = default);

    Task<BrowserSimulator> RentAsync(Action<BrowserSimulatorOptions> configure, CancellationToken cancellationToken = default);
}
