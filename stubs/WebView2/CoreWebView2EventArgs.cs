// Stand-in for Microsoft.Web.WebView2.Core's web resource request/response, web message, process-failed,
// new-window and DevTools-event arguments and the DevTools event receiver, as the Chromium-backed CoreWebView2
// stand-in raises them.
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core;

/// <summary>
/// Only All is defined in this stub; the enum in WebView2 also lists the single resource kinds,
/// such as Document, Image and Script.
/// </summary>
public enum CoreWebView2WebResourceContext
{
    All = 0,
}

/// <summary>
/// This stub's request carries only a read-only Uri; the request in WebView2 also exposes Method,
/// Headers and Content, and its Uri can be set.
/// </summary>
public class CoreWebView2WebResourceRequest
{
    internal CoreWebView2WebResourceRequest(string uri) => Uri = uri;

    public string Uri { get; }
}

public class CoreWebView2WebResourceResponse
{
    internal CoreWebView2WebResourceResponse(Stream? content, int statusCode, string reasonPhrase, string headers)
    {
        (Content, StatusCode, ReasonPhrase) = (content, statusCode, reasonPhrase);
        HeaderList = headers.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(h => h.Split(':', 2, StringSplitOptions.TrimEntries)).Where(h => h.Length == 2)
            .Select(h => new { name = h[0], value = h[1] }).ToArray();
    }

    public Stream? Content { get; }

    public int StatusCode { get; }

    public string ReasonPhrase { get; }

    internal object[] HeaderList { get; }
}

public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
{
    internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request) => Request = request;

    public CoreWebView2WebResourceRequest Request { get; }

    public CoreWebView2WebResourceResponse? Response { get; set; }
}

public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
{
    internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson) => WebMessageAsJson = webMessageAsJson;

    public string WebMessageAsJson { get; }

    // WebView2 throws when the posted message was not a string
    public string TryGetWebMessageAsString()
        => JsonSerializer.Deserialize<JsonElement>(WebMessageAsJson) is { ValueKind: JsonValueKind.String } message
            ? message.GetString()!
            : throw new ArgumentException("The message posted is not a string.");
}

// raised when the browser process has exited
public class CoreWebView2ProcessFailedEventArgs : EventArgs;

public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
{
    internal CoreWebView2NewWindowRequestedEventArgs(string uri) => Uri = uri;

    public string Uri { get; }

    public bool Handled { get; set; }
}

public class CoreWebView2DevToolsProtocolEventReceivedEventArgs : EventArgs
{
    internal CoreWebView2DevToolsProtocolEventReceivedEventArgs(string parameterObjectAsJson) => ParameterObjectAsJson = parameterObjectAsJson;

    public string ParameterObjectAsJson { get; }
}

// one DevTools event of the page's session, raised while the event's domain is enabled
public class CoreWebView2DevToolsProtocolEventReceiver
{
    private readonly CoreWebView2 _webView;

    internal CoreWebView2DevToolsProtocolEventReceiver(CoreWebView2 webView) => _webView = webView;

    public event EventHandler<CoreWebView2DevToolsProtocolEventReceivedEventArgs>? DevToolsProtocolEventReceived;

    internal void Raise(string parameterObjectAsJson) => DevToolsProtocolEventReceived?.Invoke(_webView, new(parameterObjectAsJson));
}
