/*
 * Manages one account's browser: a per-account user data folder, a JSON cookie file inside it, and
 * at most one open simulator window. _taskLock gives one task at a time exclusive use through a
 * Lease. _openLock makes concurrent opens share a single simulator. Opening writes the saved
 * cookies and then navigates to the start URL. Ending a lease or closing reads the cookies back
 * over the DevTools protocol and saves them. The window's Closed handler clears Simulator and
 * reports Stopped, so the next open creates a fresh window.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Lantern.AsService;
using Norvilio.Automation;

namespace Norvilio.OmniMarket;

/// <summary>
/// 一个账号的浏览器环境：用户数据目录、代理、语言与 Cookie；窗口打开时持有模拟器。
/// </summary>
public class AutomaBrowser
{
    /// <summary>
    /// Web defaults (camelCase, case-insensitive) are used both for the cookie file and for reading
    /// the getAllCookies result.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Omits null fields when sending cookies, so a cookie without an expiry is sent without
    /// expires.
    /// </summary>
    private static readonly JsonSerializerOptions ProtocolJson = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    private readonly IAutomaBrowserHost _host;
    /// <summary>
    /// Taken in AcquireAsync and released only when the Lease is disposed.
    /// </summary>
    private readonly SemaphoreSlim _taskLock = new(1, 1);
    /// <summary>
    /// Serializes OpenAsync, so a task and a manual show racing each other end up with the same
    /// simulator.
    /// </summary>
    private readonly SemaphoreSlim _openLock = new(1, 1);
    private AutomaAccount _state;
    /// <summary>
    /// Cached cookie list; null means it has not been loaded from the file yet.
    /// </summary>
    private List<AutomaCookie>? _cookies;
    /// <summary>
    /// True while a manually shown window is open; a finishing task then leaves the window open.
    /// Cleared when the window closes.
    /// </summary>
    private bool _shown;

    internal AutomaBrowser(IAutomaBrowserHost host, AutomaAccount account) => (_host, _state) = (host, account);

    public string Id => _state.Id;

    /// <summary>
    /// 浏览器的用户数据目录。
    /// </summary>
    public string UserDataFolder => Path.Combine(_host.EnvOptions.UserDataPath, "Browsers", Id);

    private string CookieFile => Path.Combine(UserDataFolder, "cookies.json");

    /// <summary>
    /// 窗口打开时的模拟器。
    /// </summary>
    public BrowserSimulator? Simulator { get; private set; }

    public bool IsRunning => Simulator is not null;

    /// <summary>
    /// 浏览器保存的 Cookie（窗口关闭或任务结束时从浏览器读取）。
    /// </summary>
    public IReadOnlyList<AutomaCookie> Cookies => _cookies ??= File.Exists(CookieFile)
        ? JsonSerializer.Deserialize<List<AutomaCookie>>(File.ReadAllText(CookieFile), Json) ?? []
        : [];

    /// <summary>
    /// Casts the stored account to the module's type; a different account type throws
    /// InvalidCastException.
    /// </summary>
    public T GetState<T>() where T : AutomaAccount => (T)_state;

    /// <summary>
    /// 使用修改后的账号；代理与语言在下次打开窗口时生效。
    /// </summary>
    public void Apply(AutomaAccount account) => _state = account;

    /// <summary>
    /// Builds a Cookie header value: cookies a=1 and b=2 give "a=1; b=2".
    /// </summary>
    public string GetCookieString() => string.Join("; ", Cookies.Select(x => $"{x.Name}={x.Value}"));

    /// <summary>
    /// 保存 Cookie，窗口打开时立即写入浏览器。
    /// </summary>
    public async Task SetCookiesAsync(IEnumerable<AutomaCookie> cookies)
    {
        // Copied into a new list, so the cache does not depend on the caller's enumerable.
        _cookies = [.. cookies];
        // The folder may not exist yet if the browser was never opened.
        Directory.CreateDirectory(UserDataFolder);
        await File.WriteAllTextAsync(CookieFile, JsonSerializer.Serialize(_cookies, Json));
        if (Simulator is { } simulator)
        {
            await WriteCookiesAsync(simulator);
        }
    }

    /// <summary>
    /// 打开并显示窗口，供手动操作。
    /// </summary>
    public async Task ShowAsync(CancellationToken cancellationToken = default)
    {
        var simulator = await OpenAsync(cancellationToken);
        // Set after opening, so a task lease running on this same window will not close it when
        // the task ends.
        _shown = true;
        simulator.Window.Show();
    }

    public async Task CloseAsync()
    {
        // With no window open this does nothing. Cookies are read before closing because they come
        // from the live window.
        if (Simulator is { } simulator)
        {
            await SaveCookiesAsync(simulator);
            await CloseWindowAsync(simulator);
        }
    }

    /// <summary>
    /// 关闭窗口并等它关闭，之后再打开的窗口不会拿到正在关闭的模拟器。
    /// </summary>
    private static async Task CloseWindowAsync(BrowserSimulator simulator)
    {
        // RunContinuationsAsynchronously keeps the awaiting code from running inside the window's
        // Closed event handler.
        var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        simulator.Window.Closed += (_, _) => closed.TrySetResult();
        simulator.Window.Close();
        // Waits at most 10 seconds; if Closed has not fired by then, the method returns anyway.
        await Task.WhenAny(closed.Task, Task.Delay(TimeSpan.FromSeconds(10)));
    }

    /// <summary>
    /// 供任务独占使用浏览器；窗口未打开时打开（不显示），任务结束后保存 Cookie，没有手动打开的窗口随之关闭。
    /// </summary>
    internal async Task<Lease> AcquireAsync(CancellationToken cancellationToken)
    {
        // Waits for any other task's lease first; cancellation here throws before the lock is
        // held.
        await _taskLock.WaitAsync(cancellationToken);
        try
        {
            return new Lease(this, await OpenAsync(cancellationToken));
        }
        catch
        {
            // If opening fails, no Lease exists to release the lock, so it is released here before
            // rethrowing.
            _taskLock.Release();
            throw;
        }
    }

    private async Task<BrowserSimulator> OpenAsync(CancellationToken cancellationToken)
    {
        await _openLock.WaitAsync(cancellationToken);
        try
        {
            // Reuses an open window rather than starting a second simulator on the same
            // exclusively locked data folder.
            if (Simulator is { } opened) return opened;
            var env = _host.EnvOptions;
            Directory.CreateDirectory(UserDataFolder);
            // A blank account language falls back to the environment default. Proxy is null when
            // the provider returns no proxy for ProxyId.
            var simulator = await _host.BrowserManager.CreateAsync(new BrowserSimulatorOptions
            {
                Title = _state.ToDisplayName(),
                IconPath = env.IconPath,
                Language = string.IsNullOrWhiteSpace(_state.Language) ? env.DefaultLanguage : _state.Language,
                UserDataFolder = UserDataFolder,
                Width = env.Width,
                Height = env.Height,
                IsExclusiveUserDataFolderAccess = true,
                Proxy = _host.ProxyProvider.GetProxy(_state.ProxyId)?.Address,
                NewWindowHandling = env.NewWindowHandling,
            }, cancellationToken);
            // On close this clears Simulator and _shown and reports Stopped. Later calls then see
            // no window, and a lease holding the old simulator skips its cleanup.
            simulator.Window.Closed += (_, _) =>
            {
                Simulator = null;
                _shown = false;
                _host.OnBrowserStatusChanged(this, AutomaBrowserStatus.Stopped);
            };
            Simulator = simulator;
            _host.OnBrowserStatusChanged(this, AutomaBrowserStatus.Running);
            // Cookies are written before navigating, so the start page loads with the saved
            // session.
            await WriteCookiesAsync(simulator);
            await simulator.GotoAsync(env.StartUrl, cancellationToken);
            return simulator;
        }
        finally
        {
            _openLock.Release();
        }
    }

    private async Task WriteCookiesAsync(BrowserSimulator simulator)
    {
        // No DevTools call is made when there are no saved cookies.
        if (Cookies.Count == 0) return;
        // Maps to Network.setCookies fields. An Expires of 0 or less becomes null, which
        // ProtocolJson omits, leaving a session cookie.
        var cookies = Cookies.Select(x => new { name = x.Name, value = x.Value, domain = x.Domain, path = x.Path, expires = x.Expires > 0 ? x.Expires : (double?)null, httpOnly = x.HttpOnly, secure = x.Secure });
        await simulator.CallDevToolsProtocolMethodAsync("Network.setCookies", JsonSerializer.Serialize(new { cookies }, ProtocolJson));
    }

    private async Task SaveCookiesAsync(BrowserSimulator simulator)
    {
        // Replaces both the cache and the file with the browser's cookies. Errors are swallowed
        // only when the window has already closed; otherwise they propagate.
        try
        {
            using var result = JsonDocument.Parse(await simulator.CallDevToolsProtocolMethodAsync("Network.getAllCookies", "{}"));
            _cookies = result.RootElement.GetProperty("cookies").Deserialize<List<AutomaCookie>>(Json) ?? [];
            await File.WriteAllTextAsync(CookieFile, JsonSerializer.Serialize(_cookies, Json));
        }
        catch (Exception) when (Simulator is null)
        {
            // 窗口已被关闭
        }
    }

    /// <summary>
    /// Handed out by AcquireAsync. Disposing it saves cookies, closes a window nobody showed
    /// manually, and in every case releases the task lock.
    /// </summary>
    internal sealed class Lease(AutomaBrowser browser, BrowserSimulator simulator) : IAsyncDisposable
    {
        public BrowserSimulator Simulator { get; } = simulator;

        public async ValueTask DisposeAsync()
        {
            try
            {
                // Acts only if the leased window is still the current one. If it was closed, or
                // closed and reopened, the newer window is left alone.
                if (browser.Simulator == Simulator)
                {
                    await browser.SaveCookiesAsync(Simulator);
                    if (!browser._shown) await CloseWindowAsync(Simulator);
                }
            }
            finally
            {
                // Released in finally, so a failed cookie save or close still lets the next task
                // in.
                browser._taskLock.Release();
            }
        }
    }
}

/// <summary>
/// 浏览器所属的浏览器服务。
/// </summary>
internal interface IAutomaBrowserHost
{
    AutomaBrowserEnvOptions EnvOptions { get; }

    IBrowserSimulatorManager BrowserManager { get; }

    IAutomaProxyProvider ProxyProvider { get; }

    /// <summary>
    /// Called with Running after a window opens and with Stopped when it closes.
    /// </summary>
    void OnBrowserStatusChanged(AutomaBrowser browser, AutomaBrowserStatus status);
}
