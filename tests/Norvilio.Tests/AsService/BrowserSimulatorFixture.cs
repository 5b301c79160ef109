/*
 * Starts a local web server with the test page and its routes, then builds the Lantern
 * service-mode container with a two-window simulator pool. It then creates one simulator through
 * the manager for the test class to share. Url, Services and Simulator stay null until
 * InitializeAsync has finished. DisposeAsync closes the simulator window first, then disposes the
 * container, then stops the server.
 */
using Avalonia.Threading;
using Lantern;
using Lantern.AsService;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Norvilio.Tests.AsService;

/// <summary>
/// The services UseAsService and AddBrowserSimulatorPool register, one simulator made by the manager, and the test
/// pages served on 127.0.0.1 (a free port). Needs the Lantern host (its Avalonia UI thread) of the collection.
/// </summary>
public sealed class BrowserSimulatorFixture : IAsyncLifetime
{
    /// <summary>
    /// Key of the keyed pool registration; the pool test resolves IBrowserSimulatorPool with this
    /// same value.
    /// </summary>
    public const string PoolKey = "test";

    private const string Page = """
        <!DOCTYPE html><html><body>
        <button id="b" onclick="this.textContent = 'clicked'">b</button>
        <div id="editor" contenteditable="true">a</div>
        <input id="file" type="file" style="display:none" onchange="window.picked = this.files[0].name">
        <iframe src="/frame"></iframe>
        <div style="height:3000px"></div>
        <div id="box" style="width:80px;height:40px" onmousedown="window.trusted = event.isTrusted"></div>
        </body></html>
        """;

    /// <summary>
    /// The iframe body stays empty for about 300 ms before #inner is written, so the frame-selector
    /// tests have to wait rather than find it at once.
    /// </summary>
    private const string Frame = "<!DOCTYPE html><body><script>setTimeout(() => document.body.innerHTML = '<p id=\"inner\">x</p>', 300)</script></body>";

    private WebApplication _server = null!;

    public string Folder { get; } = Directory.CreateTempSubdirectory("simulator-").FullName;

    public string Url { get; private set; } = null!;

    public ServiceProvider Services { get; private set; } = null!;

    public BrowserSimulator Simulator { get; private set; } = null!;

    /// <summary>
    /// A public field rather than a property so Interlocked.Increment can take it by ref; it counts
    /// requests that reached the server under /blocked/.
    /// </summary>
    public int BlockedRequests;

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port, which is why Url is read back from
        // the server after it starts.
        _server = WebApplication.CreateSlimBuilder(["--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]).Build();
        _server.MapGet("/", () => Results.Content(Page, "text/html"));
        _server.MapGet("/frame", () => Results.Content(Frame, "text/html"));
        _server.MapPost("/api/data", () => Results.Json(new { ok = true }));
        // The handler only bumps the counter, so any request that gets past the route abort shows
        // up as a non-zero BlockedRequests.
        _server.MapGet("/blocked/{**rest}", () => Interlocked.Increment(ref BlockedRequests));
        // The 5 second delay outlasts the 500 ms load timeout used by the Goto timeout test.
        _server.MapGet("/slow", async () => { await Task.Delay(5000); return Results.Content(Page, "text/html"); });
        await _server.StartAsync();
        // Urls only holds the bound address after StartAsync, so this line must follow the start.
        Url = _server.Urls.First();

        var lantern = LanternAppBuilder.CreateDefault([]).UseAsService();
        // Size 2 is the ceiling the pool test checks; pool windows use the "pool" profile folder
        // and the main simulator uses "main", so the two never share a user data folder.
        lantern.Services.AddBrowserSimulatorPool(PoolKey, 2, o => o.UserDataFolder = Path.Combine(Folder, "pool"));
        Services = lantern.Services.BuildServiceProvider();
        Simulator = await Services.GetRequiredService<IBrowserSimulatorManager>().CreateAsync(new BrowserSimulatorOptions { UserDataFolder = Path.Combine(Folder, "main") });
    }

    public async Task DisposeAsync()
    {
        // The simulator window is an Avalonia window, so it is closed through the UI thread
        // dispatcher and awaited before the services go away.
        await Dispatcher.UIThread.InvokeAsync(Simulator.Window.Close);
        await Services.DisposeAsync();
        await _server.DisposeAsync();
        try { Directory.Delete(Folder, true); } catch (IOException) { } // Chromium may still be writing its profile
    }
}
