/*
 * Declares the contracts the app is built on. An application exposes its main window and a startup
 * token, and a browser window wraps a WebView2 core and offers an open-file dialog. A factory
 * builds a window from a service provider, and two small types describe the dialog's file type
 * filter.
 */
using Microsoft.Web.WebView2.Core;

namespace Lantern;

public interface ILanternApp
{
    IBrowserWindow MainWindow { get; }

    /// <summary>应用启动后触发；启动后再注册的回调立即执行</summary>
    CancellationToken AppStartup { get; }
}

public interface IBrowserWindow
{
    CoreWebView2 WebView { get; }

    Task<string[]?> OpenFileDialogAsync(OpenFileOptions options);
}

public interface IBrowserWindowFactory
{
    IBrowserWindow Create(IServiceProvider services);
}

public class OpenFileOptions
{
    public IList<FileDialogFileType> FileTypeFilter { get; set; } = [];
}

public class FileDialogFileType(string name, params string[] patterns)
{
    public string Name { get; } = name;

    /// <summary>如 "*.png"</summary>
    public string[] Patterns { get; } = patterns;
}
