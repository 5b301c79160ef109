using Lantern;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Automation;
using Norvilio.Cloud;
using Norvilio.Cloud.Client;
using Norvilio.OmniMarket;
using Norvilio.OmniMarket.LinkedIn;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.Tests.Cloud;
using SourceGeneration.ActionDispatcher;
using Sites;

namespace Norvilio.Tests.LinkedIn;

/// <summary>
/// The LinkedIn module as Program.cs registers it, over a temporary user data folder, against the stand-in sites (in
/// process on a free port, reached through the WebView2 stand-in's host-resolver-rules as the README's start does) and
/// the cloud stand-in; browsers headless. The Lantern host of the collection runs the browser windows.
/// </summary>
public sealed class LinkedInFixture : IAsyncLifetime
{
    private readonly CloudServerFixture _cloud = new();
    private readonly List<ServiceProvider> _runs = [];
    private WebApplication _sites = null!;

    public string Folder { get; } = Directory.CreateTempSubdirectory("linkedin-").FullName;

    public SitesStore Sites => _sites.Services.GetRequiredService<SitesStore>();

    public IServiceProvider Services => _runs[0];

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        await _cloud.InitializeAsync();
        _sites = SitesApp.Build(["--urls=https://127.0.0.1:0", "--DataFolder=" + Path.Combine(Folder, "sites"), "--Logging:LogLevel:Default=Warning"]);
        await _sites.StartAsync();
        var port = new Uri(_sites.Urls.First()).Port;
        Environment.SetEnvironmentVariable("WEBVIEW2_HEADLESS", "1");
        Environment.SetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS",
            $"--host-resolver-rules=\"MAP www.linkedin.com 127.0.0.1:{port}, MAP *.google.com 127.0.0.1:{port}\" --ignore-certificate-errors");
    }

    /// <summary>The first run of the program, started once for the test classes that share the fixture.</summary>
    public async Task EnsureStartedAsync(ILanternApp app)
    {
        if (_runs.Count > 0) return;
        // 随机头像等云服务需要已登录的用户
        var run = await StartAsync(app);
        var user = "u" + Guid.NewGuid().ToString("N")[..8];
        await run.GetRequiredService<CloudClient>().SignUpAsync(new AuthSignUpRequest { UserName = user, Password = "pw-1" });
        await run.GetRequiredService<CloudClient>().RequestTokenAsync(user, "pw-1", "password");
    }

    /// <summary>A run of the program over the fixture's folder with the module's services started.</summary>
    public async Task<IServiceProvider> StartAsync(ILanternApp app)
    {
        var services = LanternAppBuilder.CreateDefault([]).UseAsService().Services.AddSingleton(app);
        services.AddNorvilioCloudClient(o => { o.Url = _cloud.Url; o.AppId = 1; o.Version = new(1, 0); });
        services.AddNorvilio(new NorvilioUIOptions { UserDataFolder = Folder });
        services.AddNorvilioProxyServer(Folder);
        services.AddNorvilioLinkedIn(Folder);
        var run = services.BuildServiceProvider();
        _runs.Add(run);
        await run.StartNorvilioServicesAsync();
        return run;
    }

    public async Task RunAsync(AutomaTask task)
    {
        await Get<LinkedInAutomaTaskManager>().Execute(task);
        Assert.True(task.Status == AutomaTaskStatus.Completed, $"{task.Name}: {task.Status} {task.Error}");
    }

    internal AutomaBrowser Browser(LinkedInAccount account) => Get<LinkedInAutomaBrowserService>().FindBrowser(account.Id);

    /// <summary>A new account imported with a new Google e-mail and signed in to LinkedIn through Google.</summary>
    internal async Task<LinkedInAccount> SignedInAccountAsync()
    {
        var email = $"t{Guid.NewGuid():N}"[..9] + "@gmail.com";
        await Get<IActionDispatcher>().Dispatch(new AccountImportCommand
        {
            GroupId = 0,
            ProxyId = 0,
            Accounts = [new() { UserName = email, Password = "pw-" + email, RecoveryEmail = "" }],
        });
        var account = Get<LinkedInState>().Accounts.Single(x => x.UserName == email);
        await RunAsync(new LinkedInLoginTask(Browser(account)));
        return account;
    }

    internal SitesStore.Member Member(LinkedInAccount account) => Sites.D.Members.Single(x => x.Email == account.UserName);

    public async Task DisposeAsync()
    {
        foreach (var run in _runs) await run.DisposeAsync();
        await _sites.DisposeAsync();
        await _cloud.DisposeAsync();
    }
}
