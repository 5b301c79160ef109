using Lantern;
using Microsoft.AspNetCore.Components.Web;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lantern.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.FileProviders;
using Microsoft.Web.WebView2.Core;


public class LanternBlazorWindow : BrowserWindow
{
    private readonly LanternWebViewManager _webviewManager;
    private readonly string? _localFileFolder;

    public LanternBlazorWindow(BrowserWindowOptions options, IServiceProvider services, Type compoentType, string selector)
        : base(options, services.GetRequiredService<ILogger<LanternBlazorWindow>>(), null)
    {
        _webviewManager = new LanternWebViewManager(this, services, compoentType, selector);
        _localFileFolder = options.LocalFileFolder;

    }

    protected override async void OnWebViewInitialized()
    {
        // Page scripts get window.external.sendMessage and receiveMessage, which are carried over
        // WebView2's postMessage and its message event. These are the calls the Blazor side uses
        // to talk to the manager.
        await WebView.AddScriptToExecuteOnDocumentCreatedAsync(
            "window.external = { sendMessage: function(message) { window.chrome.webview.postMessage(message); }, receiveMessage: function(callback) { window.chrome.webview.addEventListener('message', function(e) { callback(e.data); }); } };");

        // Every request in every context raises WebResourceRequested, so the handler below decides
        // which requests are answered locally. Any request it leaves without a Response continues
        // as a normal request.
        WebView.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
        WebView.WebMessageReceived += (o, e) =>
        {
            // Only string messages are passed on, and they go to the manager as Blazor interop
            // traffic.
            if (e.TryGetWebMessageAsString() is string message)
            {
                _webviewManager.ReceiveMessage(message);
            }
        };
        WebView.WebResourceRequested += (o, e) =>
        {
            // Parse the incoming URL in place to determine whether we should intercept it or not.
            var span = Uri.UnescapeDataString(e.Request.Uri).AsSpan();
            // The URL is unescaped before it is parsed, so later path checks and lookups see
            // decoded characters. A URL with no "://" is left alone.
            var schemeSeparatorPosition = span.IndexOf("://");

            if (schemeSeparatorPosition < 0)
            {
                return;
            }

            if (span.StartsWith("file://") && span.Length > 7)
            {
                span = span[(span.Length > 9 && span[9] == ':' ? 8 : 7)..]; // file:///C:/x -> C:/x, file:///home/x -> /home/x
                string path;

                // A '?' at index 0 is not treated as a query. After the prefix is trimmed, a path
                // never starts with '?' anyway.
                var queryIndex = span.IndexOf('?');
                if (queryIndex > 0)
                {
                    path = span[..queryIndex].ToString();
                }
                else
                {
                    path = span.ToString();
                }

                // Trailing separators are trimmed so that a path like "C:/data/a.txt/" still
                // matches the file.
                path = path.TrimEnd('/', '\\');

                // Only files inside the window options' LocalFileFolder are served.
                if (IsInLocalFileFolder(path) && File.Exists(path))
                {
                    // FileShare.ReadWrite lets the file open even while another process is writing
                    // to it. The contents are copied into memory so that the file handle closes at
                    // the end of the scope while WebView2 reads the copy.
                    using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);

                    e.Response = WebView.Environment.CreateWebResourceResponse(ms, 200, "OK", $"Content-Type: application/octet-stream");
                }
                else
                {
                    e.Response = WebView.Environment.CreateWebResourceResponse(null, 404, "NotFound", $"Content-Type: application/octet-stream");
                    return;
                }
            }
            else
            {
                if (!span.StartsWith(LanternWebViewManager.AppBaseUrlString, StringComparison.Ordinal))
                {
                    // This is for a webpage or external resource, not a component or static asset
                    return;
                }
                var isPage = true;
                // Best-effort guess: if the last path segment contains a dot, treat the request as a static asset
                // rather than a page.
                var afterScheme = span[(schemeSeparatorPosition + 3)..];
                schemeSeparatorPosition = afterScheme.IndexOf('/');
                if (schemeSeparatorPosition > 0)
                {
                    var finalSegment = afterScheme[schemeSeparatorPosition..];

                    // For example, "localhost/css/site.css" gives the segment "/css/site.css",
                    // where the last '/' is at 4 and the last '.' is at 9, so it is an asset.
                    // "localhost/counter" has no '.' (-1), so it is a page.
                    isPage = finalSegment.LastIndexOf('/') > finalSegment.LastIndexOf('.');
                }

                // The query is cut off before the lookup, so "/app.css?v=1" is looked up as
                // "/app.css".
                schemeSeparatorPosition = span.IndexOf('?');
                if (schemeSeparatorPosition != -1)
                {
                    span = span[..schemeSeparatorPosition];
                }
                // For pages, the manager may fall back to the host page. If the lookup fails, no
                // response is set and the request goes ahead unchanged. Only the Content-Type
                // header is forwarded.
                if (_webviewManager.TryGetResponseContent(span.ToString(), isPage, out var statusCode, out var statusMessage, out var content, out var headers))
                {
                    headers.TryGetValue("Content-Type", out var contentType);
                    e.Response = WebView.Environment.CreateWebResourceResponse(content, 200, "OK", $"Content-Type: {contentType}");
                }
            }
        };
        _webviewManager.Navigate("/");
        base.OnWebViewInitialized();
    }

    /// <summary>
    /// For example, with the folder "C:/data", the path "C:/data/img/a.png" gives "img\a.png" and
    /// is inside. "C:/other" gives "..\other", and a path on another drive gives a rooted result;
    /// both are outside.
    /// </summary>
    private bool IsInLocalFileFolder(string path)
    {
        if (string.IsNullOrEmpty(_localFileFolder)) return false;
        var relative = Path.GetRelativePath(Path.GetFullPath(_localFileFolder), Path.GetFullPath(path));
        return relative != ".." && !relative.StartsWith(".." + Path.DirectorySeparatorChar) && !Path.IsPathRooted(relative);
    }

    /// <summary>
    /// The manager is disposed before the base close logic runs.
    /// </summary>
    protected override async void OnClosed(EventArgs e)
    {
        await _webviewManager.DisposeAsync();

        base.OnClosed(e);
    }


    private class LanternWebViewManager : WebViewManager
    {
        public const string AppScheme = "http";
        public static readonly Uri AppBaseUri = new Uri($"{AppScheme}://localhost/");
        public static readonly string AppBaseUrlString = $"{AppScheme}://localhost/";
        private const string HostPage = "index.html";

        private readonly LanternBlazorWindow _window;
        public LanternWebViewManager(LanternBlazorWindow window, IServiceProvider provider, Type compoentType, string selector) : base(provider, new LanternDispatcher(), AppBaseUri, provider.GetRequiredService<IFileProvider>(), new JSComponentConfigurationStore(), HostPage)
        {
                _window = window;
                // The root component is attached to the element that matches the selector inside
                // index.html.
                AddRootComponentAsync(compoentType, selector, ParameterView.Empty);
                Navigate("/");
        }

        internal bool TryGetResponseContent(string uri, bool allowFallbackOnHostPage, out int statusCode, out string statusMessage, out Stream content, out IDictionary<string, string> headers)
        => base.TryGetResponseContent(uri, allowFallbackOnHostPage, out statusCode, out statusMessage, out content, out headers);

        internal void ReceiveMessage(string message)
        => base.MessageReceived(AppBaseUri, message);
        
        protected override void NavigateCore(Uri absoluteUri)
        {
            // Navigation is handed to the window, so the URL comes back through
            // WebResourceRequested as an app URL.
            _window.Navigate(absoluteUri.ToString());
          
        }

        protected override void SendMessage(string message)
        {
            _window.WebView.PostWebMessageAsString(message);
        }
    }
}
