using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;

namespace Lantern.AsService;

/// <summary>
/// 默认的 <see cref="IBrowserSimulatorManager"/>：每个模拟器有自己的 WebView2 环境（用户数据目录与浏览器参数来自选项）。
/// </summary>
internal class BrowserSimulatorManager(ILogger<BrowserWindow> logger) : IBrowserSimulatorManager
{
    public Task<BrowserSimulator> CreateAsync(BrowserSimulatorOptions options, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            List<string> arguments = [];
            if (!string.IsNullOrEmpty(options.Proxy)) arguments.Add($"--proxy-server={options.Proxy}");
            if (!string.IsNullOrEmpty(options.Language)) arguments.AddRange([$"--lang={options.Language}", $"--accept-lang={options.Language}"]);
            if (options.IsWebRtcHidden) arguments.Add("--force-webrtc-ip-handling-policy=disable_non_proxied_udp");
            var environment = await CoreWebView2Environment.CreateAsync(null, options.UserDataFolder,
                new CoreWebView2EnvironmentOptions(string.Join(' ', arguments)) { ExclusiveUserDataFolderAccess = options.IsExclusiveUserDataFolderAccess });
            var window = new BrowserWindow(new BrowserWindowOptions
            {
                Title = options.Title,
                Icon = options.IconPath,
                Width = options.Width,
                Height = options.Height,
                UserDataFolder = options.UserDataFolder,
                IsInPrivateMode = options.IsInPrivateMode,
                IsExclusiveUserDataFolderAccess = options.IsExclusiveUserDataFolderAccess,
            }, logger, environment);
            try
            {
                await window.InitializeWebViewAsync();
            }
            catch
            {
                window.Close();
                throw;
            }
            var webView = window.WebView;
            // 页面打开新窗口（window.open、target=_blank）时不开新窗口
            webView.NewWindowRequested += (_, e) =>
            {
                e.Handled = true;
                if (options.NewWindowHandling == NewWindowHandling.ReuseWindow) webView.Navigate(e.Uri);
            };
            return new BrowserSimulator(window);
        });
    }
}
