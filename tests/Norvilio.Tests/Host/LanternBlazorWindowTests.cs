namespace Norvilio.Tests.Host;

[Collection(Shell.LanternCollection.Name)]
public class LanternBlazorWindowTests(LanternHostFixture host)
{
    [Fact]
    public void AppStartup_runs_a_callback_registered_after_startup_at_once()
    {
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
        var png = Path.Combine(inside ? host.Root : Directory.CreateTempSubdirectory().FullName, "one.png");
        File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGP4//8/AwAI/AL+p5qgoAAAAABJRU5ErkJggg=="));
        await host.WaitForAsync("document.querySelector('h1')");
        await host.WaitForAsync($"(window.img = new Image()).src = 'file://{png}'");

        Assert.Equal(width, await host.WaitForAsync("img.complete ? img.naturalWidth : null"));
    }
}
