/*
 * Builds and runs the desktop app: Main loads settings with GetConfig, turns on debug mode when
 * asked, and sets up a Lantern app with a tray icon and an embedded Blazor window through
 * ConfigueNorvilioUI. It then registers logging, the cloud client and the proxy, LinkedIn,
 * aggregation and AI services, and runs until the main window closes. GetConfig reads
 * appsettings.json from the program folder, or falls back to defaults when it cannot. It then
 * fills in the version, icon, data folder and server addresses. The two static paths are shared by
 * Main and GetConfig.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Norvilio.Cloud;
using Norvilio.Cloud.Client;
using Norvilio.OmniMarket;
using Norvilio.OmniMarket.AI;
using Norvilio.OmniMarket.Aggregation;
using Norvilio.OmniMarket.LinkedIn;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Windows;
using Lantern;
using Lantern.Blazor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Norvilio.OmniMarket
{
    internal static class NorvilioServiceCollectionExtensions
    {
        /// <summary>
        /// Sets up the tray and the main window from one options object and returns the same
        /// builder, so Main can keep chaining calls. Debug turns on the context menus, dev tools
        /// and accelerator keys together.
        /// </summary>
        public static LanternAppBuilder ConfigueNorvilioUI(this LanternAppBuilder app, NorvilioUIOptions config)
        {
            return app
                // 托盘
                .ConfigureTrayIcon(tray =>
                {
                    tray.Tooltip = config.Title;
                    tray.Icon = config.Icon;
                    // The tray menu has two items: one reopens the main window and one shuts the
                    // app down.
                    tray.MenuItems =
                    [
                        TrayMenuItem.ShowMainWindow("打开"),
                        TrayMenuItem.Shutdown("退出")
                    ];
                })
                // 窗口
                .ConfigueWindow(string.Empty, new EmbedBlazorWindowFactory<App>("app", new()
                {
                    IsExclusiveUserDataFolderAccess = true,
                    Title = config.Title,
                    Icon = config.Icon,
                    Width = 1366,
                    Height = 800,
                    MinWidth = 1366,
                    MinHeight = 800,
                    IsWebSecurityDisabled = true,
                    IsStatusBarEnabled = false,
                    IsFileAccessEnabled = false,
                    LocalFileFolder = config.UserDataFolder,
                    IsBuiltInErrorPageEnabled = false,
                    IsGpuDisabled = true,
                    IsZoomControlEnabled = false,
                    IsPasswordAutosaveEnabled = false,
                    IsGeneralAutofillEnabled = false,
                    IsDefaultContextMenusEnabled = config.Debug,
                    IsDevToolsEnabled = config.Debug,
                    IsDefaultAcceleratorKeysEnabled = config.Debug,
                    LoadingText = "正在加载..."
                }));
        }
    }

    internal class Program
    {
        /// <summary>
        /// Per-user data root under local application data; it holds an optional icon override and
        /// is given to the proxy, LinkedIn and aggregation services.
        /// </summary>
        private static readonly string UserDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Norvilio");
        /// <summary>
        /// Program folder: the place for appsettings.json and the bundled default icon.
        /// </summary>
        private static readonly string CurrentPath = AppDomain.CurrentDomain.BaseDirectory;

        [STAThread]
        private static void Main(string[] args)
        {
            // Settings are loaded before the builder is made, because the debug flag feeds the
            // window options.
            var config = GetConfig();
            // Only an exact "--debug" argument counts, and a null args array is allowed.
            if (args != null && args.Contains("--debug"))
            {
                config.Debug = true;
            }

            // 创建应用
            LanternAppBuilder app = LanternAppBuilder.CreateDefault(args)
                .UseAsService()
                .UseBlazorWebView()
                .ConfigueNorvilioUI(config);

            // Event
            app.Services.AddLogging((builder) =>
            {
                // EventLog 只在 Windows 上可用，其他系统上会让所有 ILogger 抛出异常
                if (OperatingSystem.IsWindows()) builder.AddEventLog().AddFilter((x) => x >= LogLevel.Error);
            });

            //NorvilioCloud
            app.Services.AddNorvilioCloudClient(options =>
            {
                options.Url = config.ConnectServer;
                // A null FaceRecognionServer falls back to the main server, which covers a
                // settings file that only names ConnectServer.
                options.FaceRecognionUrl = config.FaceRecognionServer ?? config.ConnectServer;
                options.Version = config.Version;
                options.AppId = 1;
            });

            // Norvilio
            app.Services.AddNorvilio(config);
            //ProxyServer
            app.Services.AddNorvilioProxyServer(UserDataPath);
            // LinkedIn
            app.Services.AddNorvilioLinkedIn(UserDataPath);
            // Aggregation
            app.Services.AddNorvilioAggregation(UserDataPath);
            // AI
            app.Services.AddNorvilioAI();

            // 构建并运行应用
            app.Build(ShutdownMode.OnMainWindowClose).Run();
        }

        private static NorvilioUIOptions GetConfig()
        {
            Version GetVersion()
            {
                // Assumes the assembly carries a version number.
                var version = typeof(Program).Assembly.GetName().Version!;
                if (version.Revision == 0)
                {
                    return new Version(version.Major, version.Minor, version.Build);
                }
                else
                {
                    return version;
                }
            }

            string GetIcon()
            {
                var iconFile = new FileInfo(Path.Combine(UserDataPath, "app.ico"));
                if (iconFile.Exists)
                {
                    // An empty icon override is deleted if possible, and any error is ignored; the
                    // bundled icon is used instead.
                    if (iconFile.Length == 0)
                    {
                        try { iconFile.Delete(); } catch { }
                        return Path.Combine(CurrentPath, "app.ico");
                    }
                    else
                    {
                        return iconFile.FullName;
                    }
                }
                else
                {
                    return Path.Combine(CurrentPath, "app.ico");
                }
            }

            // Creates the data folder up front so that later services can use it.
            Directory.CreateDirectory(UserDataPath);

            NorvilioUIOptions? config = null;
            var configJsonPath = Path.Combine(CurrentPath, "appsettings.json");
            if (File.Exists(configJsonPath))
            {
                // A read or parse failure is swallowed and leaves config null, so the defaults
                // below apply.
                try { config = JsonSerializer.Deserialize<NorvilioUIOptions>(File.ReadAllText(configJsonPath)); } catch { }
            }
            config ??= new NorvilioUIOptions();
            // Version and Icon are always set here, whatever the file held.
            config.Version = GetVersion();
            config.Icon = GetIcon();
            // A blank or whitespace-only folder is replaced by the per-user data root.
            if (string.IsNullOrWhiteSpace(config.UserDataFolder))
            {
                config.UserDataFolder = UserDataPath;
            }
            // Both addresses are set only when ConnectServer is blank, so a FaceRecognionServer
            // from the file is overwritten in that case.
            if (string.IsNullOrWhiteSpace(config.ConnectServer))
            {
                config.ConnectServer = "http://203.0.113.10:8002/api/v3";
                config.FaceRecognionServer = "http://203.0.113.11:8001/api/v3/";
            }
            return config;
        }
    }
}
