// Stand-in for Microsoft.Web.WebView2.Core's CoreWebView2 and CoreWebView2Settings: one Chromium page driven
// over the DevTools protocol. Fetch interception raises WebResourceRequested, an injected window.chrome.webview
// (postMessage / addEventListener('message')) carries web messages through a Runtime binding, DevTools events of
// the page's session reach GetDevToolsProtocolEventReceiver(name), a window the page opens raises
// NewWindowRequested (and is closed again when handled), Reload reloads the page, and events are raised on the
// SynchronizationContext that created the WebView, as WebView2 raises them on its UI thread.
using System.Text.Encodings.Web;
using System.Text.Json;
using PuppeteerSharp;

namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2
{
    private const string Binding = "__webview2Post";
    private const string Bridge = """
        (() => {
            const post = window.__webview2Post, listeners = [];
            window.chrome = window.chrome || {};
            window.chrome.webview = {
                postMessage: m => post(JSON.stringify(m)),
                addEventListener: (t, f) => t === 'message' && listeners.push(f),
                removeEventListener: (t, f) => listeners.includes(f) && listeners.splice(listeners.indexOf(f), 1),
                __dispatch: data => listeners.slice().forEach(f => f({ data }))
            };
        })();
        """;

    private static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly CDPSession _session;
    private readonly SynchronizationContext? _sync;
    private readonly List<string> _filters = [];
    private readonly Dictionary<string, CoreWebView2DevToolsProtocolEventReceiver> _receivers = [];
    private Task _commands = Task.CompletedTask;

    internal CoreWebView2(CoreWebView2Environment environment, IPage page, CDPSession session, SynchronizationContext? sync)
    {
        (Environment, Page, _session, _sync) = (environment, page, session, sync);
        Settings = new CoreWebView2Settings(this);
    }

    internal IPage Page { get; }

    internal bool Closing { get; set; }

    public CoreWebView2Environment Environment { get; }

    public CoreWebView2Settings Settings { get; }

    public string Source => Page.Url;

    public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;

    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

    public event EventHandler<CoreWebView2ProcessFailedEventArgs>? ProcessFailed;

    public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;

    internal async Task InitializeAsync()
    {
        _session.MessageReceived += OnMessage;
        Page.Browser.Disconnected += (_, _) =>
        {
            if (!Closing) Raise(() => ProcessFailed?.Invoke(this, new()));
        };
        Page.Browser.TargetCreated += OnTargetCreated;
        await _session.SendAsync("Page.enable").ConfigureAwait(false);
        await _session.SendAsync("Runtime.enable").ConfigureAwait(false);
        await _session.SendAsync("Runtime.addBinding", new { name = Binding }).ConfigureAwait(false);
        await AddScriptToExecuteOnDocumentCreatedAsync(Bridge).ConfigureAwait(false);
    }

    /// <summary>
    /// The URI is sent to Chromium unchecked, whereas WebView2 throws ArgumentException for a URI
    /// that is not absolute.
    /// </summary>
    public void Navigate(string uri) => Post("Page.navigate", new { url = uri });

    public async Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
    {
        var result = await _session.SendAsync("Page.addScriptToEvaluateOnNewDocument", new { source = javaScript }).ConfigureAwait(false);
        return result!.Value.GetProperty("identifier").GetString()!;
    }

    internal void RemoveScriptToExecuteOnDocumentCreated(string id) => Post("Page.removeScriptToEvaluateOnNewDocument", new { identifier = id });

    // the completion value as JSON, "null" for undefined or a thrown exception, as WebView2 returns it
    public async Task<string> ExecuteScriptAsync(string javaScript)
    {
        var result = (await _session.SendAsync("Runtime.evaluate", new { expression = javaScript, returnByValue = true }).ConfigureAwait(false))!.Value;
        return result.TryGetProperty("exceptionDetails", out _) || !result.GetProperty("result").TryGetProperty("value", out var value) ? "null" : JsonSerializer.Serialize(value, Json);
    }

    public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext)
    {
        // ResourceContext is ignored here, so requests of every kind whose URL matches a pattern
        // are paused, whereas WebView2 raises WebResourceRequested only for the given resource
        // context.
        _filters.Add(uri);
        Post("Fetch.enable", new { patterns = _filters.Select(f => new { urlPattern = f }).ToArray() });
    }

    public void PostWebMessageAsString(string webMessageAsString)
    {
        if (Settings.IsWebMessageEnabled)
        {
            Post("Runtime.evaluate", new { expression = $"window.chrome.webview.__dispatch({JsonSerializer.Serialize(webMessageAsString)})" });
        }
    }

    public async Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
    {
        using var parameters = JsonDocument.Parse(parametersAsJson);
        var result = await _session.SendAsync(methodName, parameters.RootElement).ConfigureAwait(false);
        return result?.GetRawText() ?? "{}";
    }

    public CoreWebView2DevToolsProtocolEventReceiver GetDevToolsProtocolEventReceiver(string eventName)
    {
        lock (_receivers)
        {
            if (!_receivers.TryGetValue(eventName, out var receiver)) _receivers[eventName] = receiver = new(this);
            return receiver;
        }
    }

    public void Reload() => Post("Page.reload", new { });

    internal void SetWindowSize(int width, int height) => SetWindowBounds(new { width, height });

    // "normal", "minimized"
    internal void SetWindowState(string windowState) => SetWindowBounds(new { windowState });

    private void SetWindowBounds(object bounds) => Chain(async () =>
    {
        var window = await _session.SendAsync("Browser.getWindowForTarget").ConfigureAwait(false);
        await _session.SendAsync("Browser.setWindowBounds", new { windowId = window!.Value.GetProperty("windowId").GetInt32(), bounds }).ConfigureAwait(false);
    });

    // sent in the order given (web messages must keep their order), without waiting for the reply:
    // Page.navigate answers only once a paused request of the page has been fulfilled
    internal void Post(string method, object args) => Chain(() => _session.SendAsync(method, args, false));

    private void Chain(Func<Task> command)
    {
        lock (_filters)
        {
            _commands = _commands.ContinueWith(async _ =>
            {
                try { await command().ConfigureAwait(false); }
                catch (Exception) when (Closing || _session.Detached) { }
            }).Unwrap();
        }
    }

    private void Raise(Action action)
    {
        // With no SynchronizationContext, the action runs on whatever thread delivered the
        // DevTools event, whereas WebView2 always raises its events on its UI thread.
        if (_sync == null) action();
        else _sync.Post(_ => action(), null);
    }

    private void OnTargetCreated(object? sender, TargetChangedArgs e)
    {
        // Chromium has already opened the window when this runs, and an unhandled one stays open,
        // whereas WebView2 raises NewWindowRequested before any window exists.
        if (e.Target.Opener != Page.Target) return;
        Raise(() =>
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs(e.Target.Url);
            NewWindowRequested?.Invoke(this, args);
            // handled: WebView2 opens no window then
            if (args.Handled) e.Target.PageAsync().ContinueWith(t => t.Result?.CloseAsync(), TaskContinuationOptions.OnlyOnRanToCompletion);
        });
    }

    private void OnMessage(object? sender, MessageEventArgs e)
    {
        var data = e.MessageData;
        CoreWebView2DevToolsProtocolEventReceiver? receiver;
        lock (_receivers) _receivers.TryGetValue(e.MessageID, out receiver);
        if (receiver != null)
        {
            var json = data.ValueKind == JsonValueKind.Undefined ? "{}" : data.GetRawText();
            Raise(() => receiver.Raise(json));
        }
        if (e.MessageID == "Fetch.requestPaused")
        {
            var id = data.GetProperty("requestId").GetString()!;
            var request = new CoreWebView2WebResourceRequest(data.GetProperty("request").GetProperty("url").GetString()!);
            Raise(() =>
            {
                var args = new CoreWebView2WebResourceRequestedEventArgs(request);
                try
                {
                    // The paused request is answered as soon as the handlers return, so a Response
                    // set later is not used, whereas WebView2 lets a handler put off the answer
                    // through GetDeferral.
                    WebResourceRequested?.Invoke(this, args);
                }
                finally
                {
                    Respond(id, args.Response);
                }
            });
        }
        else if (e.MessageID == "Runtime.bindingCalled" && data.GetProperty("name").GetString() == Binding && Settings.IsWebMessageEnabled)
        {
            var json = data.GetProperty("payload").GetString()!;
            Raise(() => WebMessageReceived?.Invoke(this, new(json)));
        }
    }

    private void Respond(string id, CoreWebView2WebResourceResponse? response)
    {
        if (response == null)
        {
            Post("Fetch.continueRequest", new { requestId = id });
            return;
        }
        var body = new MemoryStream();
        using (response.Content)
        {
            response.Content?.CopyTo(body);
        }
        Post("Fetch.fulfillRequest", new
        {
            requestId = id,
            responseCode = response.StatusCode,
            responsePhrase = response.ReasonPhrase,
            responseHeaders = response.HeaderList,
            body = Convert.ToBase64String(body.ToArray()),
        });
    }
}

public class CoreWebView2Settings
{
    private readonly CoreWebView2 _webView;
    private bool _isScriptEnabled = true, _areDefaultContextMenusEnabled = true;
    private Task<string>? _noContextMenu;

    internal CoreWebView2Settings(CoreWebView2 webView) => _webView = webView;

    public bool IsScriptEnabled
    {
        get => _isScriptEnabled;
        set
        {
            _isScriptEnabled = value;
            _webView.Post("Emulation.setScriptExecutionDisabled", new { value = !value });
        }
    }

    public bool AreDefaultContextMenusEnabled
    {
        get => _areDefaultContextMenusEnabled;
        set
        {
            if (value == _areDefaultContextMenusEnabled) return;
            _areDefaultContextMenusEnabled = value;
            if (!value) _noContextMenu = _webView.AddScriptToExecuteOnDocumentCreatedAsync("addEventListener('contextmenu', e => e.preventDefault(), true);");
            else _noContextMenu?.ContinueWith(t => _webView.RemoveScriptToExecuteOnDocumentCreated(t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
        }
    }

    public bool IsWebMessageEnabled { get; set; } = true;

    // kept for the real API's shape; the Chromium window here has no switch for these
    public bool AreDevToolsEnabled { get; set; } = true;

    public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;

    public bool IsStatusBarEnabled { get; set; } = true;

    public bool IsBuiltInErrorPageEnabled { get; set; } = true;

    public bool AreHostObjectsAllowed { get; set; } = true;

    public bool IsZoomControlEnabled { get; set; } = true;

    public bool IsPasswordAutosaveEnabled { get; set; }

    public bool IsGeneralAutofillEnabled { get; set; } = true;
}
