/*
 * Runs an Avalonia desktop application around windows configured on the builder. The constructor
 * registers the app as ILanternApp and builds the service provider once. Run starts the classic
 * desktop lifetime, and when the framework finishes initialising, the nested Application calls
 * Start. Start creates the main window from the factory stored under the empty name, hands it to
 * the lifetime, builds the optional tray icon, and queues cancellation of the startup token.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace Lantern;

public class LanternApp : ILanternApp
{
    private readonly LanternAppBuilder _builder;
    private readonly ShutdownMode _shutdownMode;
    private readonly CancellationTokenSource _startup = new();
    private readonly IServiceProvider _services;
    private IClassicDesktopStyleApplicationLifetime? _lifetime;

    internal LanternApp(LanternAppBuilder builder, ShutdownMode shutdownMode)
    {
        (_builder, _shutdownMode) = (builder, shutdownMode);
        // The app is registered before BuildServiceProvider so that window factories and other
        // services can resolve ILanternApp; services added to the builder after this point are not
        // in the provider.
        builder.Services.AddSingleton<ILanternApp>(this);
        _services = builder.Services.BuildServiceProvider();
    }

    public IBrowserWindow MainWindow { get; private set; } = default!;

    public CancellationToken AppStartup => _startup.Token;

    /// <summary>运行应用，直到退出</summary>
    public int Run()
        => AppBuilder.Configure(() => new LanternApplication(this)).UsePlatformDetect()
            .StartWithClassicDesktopLifetime(_builder.Args, _shutdownMode);

    internal void ShowMainWindow()
    {
        // The main window factory must return an Avalonia Window subclass, or this cast and the
        // one in Start throw InvalidCastException.
        var window = (Window)MainWindow;
        window.Show();
        if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
        window.Activate();
    }

    /// <summary>
    /// Does nothing before Start has stored the lifetime.
    /// </summary>
    public void Shutdown() => _lifetime?.Shutdown();

    private void Start(IClassicDesktopStyleApplicationLifetime lifetime)
    {
        _lifetime = lifetime;
        // Throws KeyNotFoundException when no factory was registered under the empty name.
        MainWindow = _builder.Windows[string.Empty].Create(_services);
        lifetime.MainWindow = (Window)MainWindow;
        if (_builder.TrayIcon is { } tray)
        {
            var menu = new NativeMenu();
            foreach (var item in tray.MenuItems)
            {
                var menuItem = new NativeMenuItem(item.Text);
                menuItem.Click += (_, _) => item.Click(this);
                menu.Add(menuItem);
            }
            // 没有托盘宿主时（如 Xvfb）图标不显示
            TrayIcon.SetIcons(Application.Current!, [new TrayIcon { ToolTipText = tray.Tooltip, Icon = File.Exists(tray.Icon) ? new WindowIcon(tray.Icon) : null, Menu = menu }]);
        }
        // 主循环开始后（主窗口已显示）触发
        Dispatcher.UIThread.Post(_startup.Cancel);
    }

    private class LanternApplication(LanternApp app) : Application
    {
        public override void Initialize() => Styles.Add(new FluentTheme());

        public override void OnFrameworkInitializationCompleted()
        {
            app.Start((IClassicDesktopStyleApplicationLifetime)ApplicationLifetime!);
            base.OnFrameworkInitializationCompleted();
        }
    }
}
