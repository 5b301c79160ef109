/*
 * Builds a Lantern app and runs it on its own thread, because App.Run blocks for the app's
 * lifetime, then waits up to 30 seconds for startup. Its main window hosts a Blazor WebView
 * rendering Hello into the app element of an index page written to a temporary root. Files are
 * served from that root and from the test output's wwwroot. Tests reach the window through the
 * Avalonia dispatcher, and Dispose shuts the app down on the UI thread.
 */
using Avalonia.Controls;
using Dispatcher = Avalonia.Threading.Dispatcher;
using Lantern;
using Lantern.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace Norvilio.Tests.Host;

// Runs the Lantern app (Avalonia on X11: run under xvfb-run) with one Blazor main window; Chromium headless.
public sealed class LanternHostFixture : IDisposable
{
    private readonly Thread _thread;

    public LanternHostFixture()
    {
        // Set before the app is built, so the web view finds it when it starts.
        Environment.SetEnvironmentVariable("WEBVIEW2_HEADLESS", "1");
        Root = Directory.CreateTempSubdirectory("lantern").FullName;
        File.WriteAllText(Path.Combine(Root, "index.html"),
            "<!DOCTYPE html><html><head><base href=\"/\" /></head><body><app></app><script src=\"_framework/blazor.webview.js\"></script></body></html>");
        var builder = LanternAppBuilder.CreateDefault([]);
        // CompositeFileProvider returns the first provider that has a file, so a file in Root
        // takes precedence over wwwroot.
        builder.Services.AddSingleton<IFileProvider>(new CompositeFileProvider(
            new PhysicalFileProvider(Root), new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "wwwroot"))));
        builder.UseBlazorWebView().ConfigueWindow<Hello>("app", o =>
        {
            o.UserDataFolder = Path.Combine(Root, "profile");
            o.IsWebSecurityDisabled = true;
            // Root is both the profile parent and the local file folder the file URL test checks
            // against.
            o.LocalFileFolder = Root;
        });
        // The app ends when its main window closes.
        App = builder.Build(ShutdownMode.OnMainWindowClose);
        Exception? error = null;
        _thread = new Thread(() =>
        {
            try { App.Run(); }
            catch (Exception e) { error = e; } // e.g. no X display: run the tests under xvfb-run
        });
        _thread.Start();
        // Returns once startup is signalled or the app thread has died. An exception caught on
        // that thread is rethrown here on the test thread.
        SpinWait.SpinUntil(() => App.AppStartup.IsCancellationRequested || !_thread.IsAlive, TimeSpan.FromSeconds(30));
        if (error != null) throw error;
    }

    public LanternApp App { get; }

    public string Root { get; }

    // polls a script in the main window until it gives a non-null result
    public async Task<string> WaitForAsync(string script)
    {
        // "null" is also the script result text for null, so the loop continues while that literal
        // comes back: at most 300 polls 100 ms apart, about 30 seconds, after which "null" is
        // returned.
        var result = "null";
        for (var i = 0; i < 300 && result == "null"; i++)
        {
            await Task.Delay(100);
            // Before the WebView exists, a "null" result is produced so the loop simply keeps
            // polling.
            result = await Dispatcher.UIThread.InvokeAsync(() => App.MainWindow.WebView?.ExecuteScriptAsync(script) ?? Task.FromResult("null"));
        }
        return result;
    }

    public void Dispose()
    {
        Dispatcher.UIThread.Invoke(App.Shutdown);
        // The join is capped at 15 seconds.
        _thread.Join(TimeSpan.FromSeconds(15));
    }

    public class Hello : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddMarkupContent(0, "<h1>你好</h1>");
    }
}
