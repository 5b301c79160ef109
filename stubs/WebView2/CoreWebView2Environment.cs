// Stand-in for Microsoft.Web.WebView2.Core's CoreWebView2Environment, CoreWebView2EnvironmentOptions,
// CoreWebView2ControllerOptions and CoreWebView2Controller on machines without the WebView2 runtime:
// the environments of one user data folder share one Debian Chromium process (/usr/bin/chromium) driven through PuppeteerSharp.
// Popups are not blocked (WebView2 raises NewWindowRequested for every window the page opens).
// Headful (an app-mode window of its own) unless WEBVIEW2_HEADLESS=1; WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS
// is appended to the options' arguments (quote an argument holding spaces: --a="x y"). A controller can't be
// embedded in its parent window here: its Bounds size its own window and IsVisible minimizes or restores it.
using System.Drawing;
using System.Text.RegularExpressions;
using PuppeteerSharp;

namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2EnvironmentOptions
{
    public CoreWebView2EnvironmentOptions(string? additionalBrowserArguments = null) => AdditionalBrowserArguments = additionalBrowserArguments;

    public string? AdditionalBrowserArguments { get; set; }

    public bool ExclusiveUserDataFolderAccess { get; set; }
}

public class CoreWebView2ControllerOptions
{
    public bool IsInPrivateModeEnabled { get; set; }
}

public class CoreWebView2Environment
{
    private static readonly string[] BaseArgs = ["--no-sandbox", "--disable-popup-blocking", "--disable-gpu", "--disable-background-networking", "--no-first-run", "--disable-component-update", "--disable-sync", "--app=data:text/html,"];
    // environments of one user data folder share one browser process, as WebView2's do
    private static readonly Dictionary<string, Shared> Browsers = [];
    private static readonly Dictionary<string, Task> Closing = [];
    private readonly string? _executableFolder;
    private readonly CoreWebView2EnvironmentOptions _options;

    private CoreWebView2Environment(string? executableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        => (_executableFolder, UserDataFolder, _options) = (executableFolder, userDataFolder, options);

    public string UserDataFolder { get; }

    public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null, CoreWebView2EnvironmentOptions? options = null)
    {
        // WebView2's default: "<exe name>.WebView2" beside the exe
        userDataFolder ??= Path.Combine(AppContext.BaseDirectory, Path.GetFileName(Environment.ProcessPath ?? "app") + ".WebView2");
        return Task.FromResult(new CoreWebView2Environment(browserExecutableFolder, Path.GetFullPath(userDataFolder), options ?? new()));
    }

    public CoreWebView2ControllerOptions CreateCoreWebView2ControllerOptions() => new();

    public async Task<CoreWebView2Controller> CreateCoreWebView2ControllerAsync(IntPtr parentWindow, CoreWebView2ControllerOptions options)
    {
        var sync = SynchronizationContext.Current;
        Shared shared;
        bool first;
        lock (Browsers)
        {
            first = !Browsers.TryGetValue(UserDataFolder, out shared!);
            if (first) Browsers[UserDataFolder] = shared = new Shared(LaunchAsync());
            shared.Controllers++;
        }
        IPage page;
        try
        {
            var browser = await shared.Browser.ConfigureAwait(false);
            if (options.IsInPrivateModeEnabled)
            {
                // the InPrivate controllers of an environment share one off-the-record session, kept in no folder
                Task<IBrowserContext> context;
                lock (shared) context = shared.InPrivate ??= browser.CreateBrowserContextAsync();
                page = await (await context.ConfigureAwait(false)).NewPageAsync().ConfigureAwait(false);
                if (first) await (await browser.PagesAsync().ConfigureAwait(false))[0].CloseAsync().ConfigureAwait(false);
            }
            else
            {
                page = first ? (await browser.PagesAsync().ConfigureAwait(false))[0] : await browser.NewPageAsync().ConfigureAwait(false);
            }
        }
        catch
        {
            Release(null);
            throw;
        }
        var session = (CDPSession)await page.Target.CreateCDPSessionAsync().ConfigureAwait(false);
        var webView = new CoreWebView2(this, page, session, sync);
        await webView.InitializeAsync().ConfigureAwait(false);
        return new CoreWebView2Controller(this, webView);
    }

    private async Task<IBrowser> LaunchAsync()
    {
        Task? closing;
        lock (Browsers) Closing.Remove(UserDataFolder, out closing);
        if (closing != null) await closing.ConfigureAwait(false);
        var args = Split(_options.AdditionalBrowserArguments).Concat(Split(Environment.GetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS"))).ToList();
        var headless = Environment.GetEnvironmentVariable("WEBVIEW2_HEADLESS") is "1" or "true";
        Directory.CreateDirectory(UserDataFolder);
        var browser = await Puppeteer.LaunchAsync(new LaunchOptions
        {
            ExecutablePath = _executableFolder == null ? "/usr/bin/chromium" : Path.Combine(_executableFolder, "chromium"),
            Headless = headless,
            IgnoreDefaultArgs = true,
            Args = [.. BaseArgs, .. headless ? ["--headless=new"] : Array.Empty<string>(), $"--user-data-dir=\"{UserDataFolder}\"", .. args],
            DefaultViewport = null,
        }).ConfigureAwait(false);
        var process = browser.Process;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { process?.Kill(true); } catch { } };
        return browser;
    }

    public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream? Content, int StatusCode, string ReasonPhrase, string Headers)
        => new(Content, StatusCode, ReasonPhrase, Headers);

    internal void Close(IPage page) => Release(page);

    // the last page of the folder's browser closes the browser process; a new one for the folder starts after it exited
    private void Release(IPage? page)
    {
        lock (Browsers)
        {
            var shared = Browsers[UserDataFolder];
            if (--shared.Controllers > 0)
            {
                _ = page?.CloseAsync();
                return;
            }
            Browsers.Remove(UserDataFolder);
            Closing[UserDataFolder] = shared.Browser.ContinueWith(t =>
            {
                if (!t.IsCompletedSuccessfully) return;
                var process = t.Result.Process;
                try { t.Result.CloseAsync().Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
                try { if (process is { HasExited: false }) process.Kill(true); } catch (InvalidOperationException) { }
            }, TaskScheduler.Default);
        }
    }

    private sealed class Shared(Task<IBrowser> browser)
    {
        public Task<IBrowser> Browser { get; } = browser;

        public Task<IBrowserContext>? InPrivate;

        public int Controllers;
    }

    // an argument holding spaces stays quoted: Chromium's command line is built from the joined string
    private static IEnumerable<string> Split(string? arguments)
        => arguments == null ? [] : Regex.Matches(arguments, "(?:[^\\s\"]+|\"[^\"]*\")+").Select(m => m.Value);
}

public class CoreWebView2Controller
{
    private readonly CoreWebView2Environment _environment;
    private Rectangle _bounds;
    private bool _isVisible = true;

    internal CoreWebView2Controller(CoreWebView2Environment environment, CoreWebView2 webView) => (_environment, CoreWebView2) = (environment, webView);

    public CoreWebView2 CoreWebView2 { get; }

    // the stand-in's page lives in a Chromium window of its own: the bounds size that window (its position is
    // the window manager's); Chromium resizes no minimized window, so hidden bounds wait for IsVisible
    public Rectangle Bounds
    {
        get => _bounds;
        set
        {
            _bounds = value;
            if (_isVisible && value.Width > 0 && value.Height > 0)
            {
                CoreWebView2.SetWindowSize(value.Width, value.Height);
            }
        }
    }

    // hidden: the window is minimized; shown: restored to the bounds
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value) return;
            _isVisible = value;
            CoreWebView2.SetWindowState(value ? "normal" : "minimized");
            Bounds = _bounds;
        }
    }

    public void Close()
    {
        CoreWebView2.Closing = true;
        _environment.Close(CoreWebView2.Page);
    }
}
