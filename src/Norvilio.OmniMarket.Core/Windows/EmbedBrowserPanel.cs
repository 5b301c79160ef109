using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;

namespace Norvilio.OmniMarket.Windows;

/// <summary>
/// 主窗口内的嵌入浏览器：每个会话一个 WebView2（自己的用户数据目录与代理），放在窗口客户区的 Margin 之内，
/// 面板显示时只显示选中的会话。会话的环境由模块注册的 <see cref="IEmbedBrowserProvider"/> 提供。
/// </summary>
public class EmbedBrowserPanel(EmbedBlazorWindow window, IServiceProvider services)
{
    private readonly ConcurrentDictionary<string, Task<CoreWebView2Controller>> _browsers = new();
    private readonly ILogger _logger = services.GetRequiredService<ILogger<EmbedBrowserPanel>>();
    private Thickness _margin;
    private bool _shown;

    /// <summary>
    /// 浏览器区域与窗口客户区四边的距离（窗口像素）。
    /// </summary>
    public Thickness Margin
    {
        get => _margin;
        set
        {
            _margin = value;
            Dispatcher.UIThread.Post(Arrange);
        }
    }

    public string? SelectedItem { get; private set; }

    public EmbedBrowserState GetBrowserState(string id)
        => _browsers.TryGetValue(id, out var browser) && !browser.IsFaulted ? EmbedBrowserState.Online : EmbedBrowserState.Offline;

    public Task Show() => Dispatcher.UIThread.InvokeAsync(() =>
    {
        _shown = true;
        Arrange();
    }).GetTask();

    public Task Hide() => Dispatcher.UIThread.InvokeAsync(() =>
    {
        _shown = false;
        Arrange();
    }).GetTask();

    /// <summary>
    /// 选中会话并显示它的浏览器，没有打开时先打开。
    /// </summary>
    public Task SelectItemAsync(string id) => Dispatcher.UIThread.InvokeAsync(() =>
    {
        SelectedItem = id;
        Arrange();
        return OpenCoreAsync(id);
    });

    /// <summary>
    /// 在后台打开会话的浏览器（不显示），已打开时什么也不做。
    /// </summary>
    public Task OpenAsync(string id) => Dispatcher.UIThread.InvokeAsync(() => OpenCoreAsync(id));

    /// <summary>
    /// 重新加载选中会话的页面。
    /// </summary>
    public void Refresh() => Dispatcher.UIThread.Post(() =>
    {
        if (SelectedItem != null && _browsers.TryGetValue(SelectedItem, out var browser) && browser.IsCompletedSuccessfully)
        {
            browser.Result.CoreWebView2.Reload();
        }
    });

    /// <summary>
    /// 按会话新的环境（如代理）重新打开已打开的浏览器。
    /// </summary>
    public Task ResetupAsync(string id) => Dispatcher.UIThread.InvokeAsync(async () =>
    {
        if (!_browsers.ContainsKey(id)) return;
        await Close(id);
        await OpenCoreAsync(id);
    });

    /// <summary>
    /// 关闭会话的浏览器（会话删除时），打开中的在打开后关闭。
    /// </summary>
    public Task CloseAsync(string id) => Dispatcher.UIThread.InvokeAsync(() =>
    {
        if (SelectedItem == id) SelectedItem = null;
        return Close(id);
    });

    internal void CloseAll()
    {
        foreach (var id in _browsers.Keys) _ = Close(id);
    }

    private async Task OpenCoreAsync(string id)
    {
        var browser = _browsers.GetOrAdd(id, CreateAsync);
        try
        {
            await browser;
        }
        catch (Exception ex)
        {
            _browsers.TryRemove(new(id, browser));
            _logger.LogError(ex, "会话 {Id} 的浏览器打开失败", id);
        }
        Arrange();
    }

    private async Task<CoreWebView2Controller> CreateAsync(string id)
    {
        var options = services.GetRequiredService<IEmbedBrowserProvider>().GetBrowserOptions(id)
            ?? throw new InvalidOperationException($"没有会话 {id}");
        var environment = await CoreWebView2Environment.CreateAsync(null, options.UserDataFolder,
            new CoreWebView2EnvironmentOptions(string.IsNullOrEmpty(options.Proxy) ? null : $"--proxy-server={options.Proxy}"));
        var controller = await environment.CreateCoreWebView2ControllerAsync(window.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero,
            environment.CreateCoreWebView2ControllerOptions());
        controller.IsVisible = false;
        // 浏览器进程退出后会话离线，再次选中时重新打开
        controller.CoreWebView2.ProcessFailed += (_, _) => _ = Close(id);
        controller.CoreWebView2.Navigate(options.StartUrl);
        return controller;
    }

    private async Task Close(string id)
    {
        if (!_browsers.TryRemove(id, out var browser)) return;
        try
        {
            (await browser).Close();
        }
        catch (Exception)
        {
            // 打开失败已记录
        }
    }

    /// <summary>
    /// 放置浏览器，只显示选中的会话；在 UI 线程调用。
    /// </summary>
    internal void Arrange()
    {
        var size = window.IsVisible ? window.ClientSize : new Size(window.Width, window.Height);
        var scale = window.RenderScaling;
        var bounds = new System.Drawing.Rectangle((int)(_margin.Left * scale), (int)(_margin.Top * scale),
            (int)Math.Max(0, (size.Width - _margin.Left - _margin.Right) * scale),
            (int)Math.Max(0, (size.Height - _margin.Top - _margin.Bottom) * scale));
        foreach (var (id, browser) in _browsers)
        {
            if (!browser.IsCompletedSuccessfully) continue;
            browser.Result.Bounds = bounds;
            browser.Result.IsVisible = _shown && id == SelectedItem;
        }
    }
}

public enum EmbedBrowserState
{
    /// <summary>
    /// 浏览器没有打开。
    /// </summary>
    Offline,
    Online,
}

/// <summary>
/// 会话浏览器的环境。
/// </summary>
public class EmbedBrowserOptions
{
    public required string UserDataFolder { get; init; }

    public required string StartUrl { get; init; }

    /// <summary>
    /// 代理地址，为空时直连。
    /// </summary>
    public string? Proxy { get; init; }
}

/// <summary>
/// 由使用嵌入浏览器的模块注册：按会话 Id 给出浏览器的环境。
/// </summary>
public interface IEmbedBrowserProvider
{
    EmbedBrowserOptions? GetBrowserOptions(string id);
}
