/*
 * Collects what LanternApp needs before it is built: command-line arguments, a service collection
 * preloaded with logging, window factories keyed by name, and optional tray icon settings. The
 * configure methods return the builder for chaining, and Build hands the builder to LanternApp,
 * which reads these values.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Lantern;

public class LanternAppBuilder
{
    private LanternAppBuilder(string[] args) => Args = args;

    internal string[] Args { get; }

    internal Dictionary<string, IBrowserWindowFactory> Windows { get; } = [];

    internal TrayIconOptions? TrayIcon { get; private set; }

    public IServiceCollection Services { get; } = new ServiceCollection();

    public static LanternAppBuilder CreateDefault(string[] args)
    {
        var builder = new LanternAppBuilder(args);
        builder.Services.AddLogging();
        return builder;
    }

    public LanternAppBuilder ConfigureTrayIcon(Action<TrayIconOptions> configure)
    {
        // Repeated calls configure the same TrayIconOptions instance, which is created on the
        // first call.
        configure(TrayIcon ??= new TrayIconOptions());
        return this;
    }

    /// <summary>配置窗口，名称为空字符串的是主窗口</summary>
    public LanternAppBuilder ConfigueWindow(string name, IBrowserWindowFactory factory)
    {
        // Registering the same name again replaces the earlier factory.
        Windows[name] = factory;
        return this;
    }

    public LanternApp Build(ShutdownMode shutdownMode) => new(this, shutdownMode);
}

public class TrayIconOptions
{
    public string? Tooltip { get; set; }

    /// <summary>图标文件路径</summary>
    public string? Icon { get; set; }

    public IList<TrayMenuItem> MenuItems { get; set; } = [];
}

public class TrayMenuItem
{
    private TrayMenuItem(string text, Action<LanternApp> click) => (Text, Click) = (text, click);

    public string Text { get; }

    internal Action<LanternApp> Click { get; }

    /// <summary>
    /// Each factory method binds the item to a LanternApp action that runs when the tray menu item
    /// is clicked.
    /// </summary>
    public static TrayMenuItem ShowMainWindow(string text) => new(text, app => app.ShowMainWindow());

    public static TrayMenuItem Shutdown(string text) => new(text, app => app.Shutdown());
}
