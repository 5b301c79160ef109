/*
 * Tests the Lantern host's Blazor main window through LanternHostFixture. It covers the startup
 * token, serving of the index page and Blazor script, file URL access limited to the local file
 * folder, and the program's hybrid local storage. Most checks poll a script with WaitForAsync,
 * whose results come back JSON-encoded, hence the quoted strings.
 */
using Avalonia.Threading;
using Lantern;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Cloud.Components;

namespace Norvilio.Tests.Host;

[Collection(Shell.LanternCollection.Name)]
public class LanternBlazorWindowTests(LanternHostFixture host)
{
    [Fact]
    public void AppStartup_runs_a_callback_registered_after_startup_at_once()
    {
        // AppStartup is a token that is already cancelled once startup has finished. Register on a
        // cancelled token runs the callback synchronously, so ran is true on the next line.
        Assert.True(host.App.AppStartup.IsCancellationRequested);
        var ran = false;
        host.App.AppStartup.Register(() => ran = true);
        Assert.True(ran);
    }

    [Fact]
    public async Task Index_and_blazor_webview_js_are_served_and_the_root_component_renders()
    {
        Assert.Equal("\"你好\"", await host.WaitForAsync("document.querySelector('h1')?.textContent ?? null"));
        Assert.Equal("\"http://localhost/\"", await host.WaitForAsync("location.href"));
    }

    [Theory]
    [InlineData(true, "1")]
    [InlineData(false, "0")]
    public async Task File_url_is_served_only_inside_the_local_file_folder(bool inside, string width)
    {
        // Inside means the fixture's Root, which is the window's LocalFileFolder; outside means a
        // fresh temporary folder.
        var png = Path.Combine(inside ? host.Root : Directory.CreateTempSubdirectory().FullName, "one.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGP4//8/AwAI/AL+p5qgoAAAAABJRU5ErkJggg=="));
        await host.WaitForAsync("document.querySelector('h1')");
        // The assignment evaluates to a non-null string, so this wait returns on its first poll.
        await host.WaitForAsync($"(window.img = new Image()).src = 'file://{png}'");

        // complete is also true for an image that failed, and naturalWidth is then 0; that is the
        // outside case.
        Assert.Equal(width, await host.WaitForAsync("img.complete ? img.naturalWidth : null"));
    }

    // a new run of the program's hybrid local storage over the main window's localStorage, read on the UI thread
    private ILocalStorage Storage() => new ServiceCollection().AddSingleton<ILanternApp>(host.App).AddNorvilioHybridLocalStorage()
        .BuildServiceProvider().GetRequiredService<ILocalStorage>();

    /// <summary>
    /// Storage reads are dispatched to the Avalonia UI thread, which owns the main window.
    /// </summary>
    private static Task<T?> GetAsync<T>(ILocalStorage storage, string key) => Dispatcher.UIThread.InvokeAsync(() => storage.GetAsync<T>(key).AsTask());

    [Fact]
    public async Task Hybrid_local_storage_reads_back_a_stored_string()
    {
        await host.WaitForAsync("document.querySelector('h1')");
        // The value is written through one instance and read through a new one, so it has to come
        // from storage rather than from that instance.
        await Storage().SetAsync("greeting", "你好");

        Assert.Equal("你好", await GetAsync<string>(Storage(), "greeting"));
    }

    [Fact]
    public async Task Hybrid_local_storage_reads_a_missing_bool_twice_as_false()
    {
        await host.WaitForAsync("document.querySelector('h1')");
        var storage = Storage();

        // Reading twice checks that a second read of the missing key still gives false.
        Assert.False(await GetAsync<bool>(storage, "missing"));
        Assert.False(await GetAsync<bool>(storage, "missing"));
    }
}
