/*
 * Drives sign-up, password sign-in, code sign-in, session restore and sign-out through a service
 * provider built like the program's own, against a cloud server fixture. Each test instance gets
 * its own temp folder and random user name, so tests don't share accounts or saved tokens. Start
 * builds one provider per simulated run over that folder, and a later Start is how restore and
 * sign-out persistence are checked.
 */
using Lantern;
using Norvilio;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Cloud;
using Norvilio.Cloud.Client;
using Norvilio.Cloud.Components;
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket;
using Norvilio.Tests.Cloud;
using Norvilio.Tests.Host;

namespace Norvilio.Tests.Shell;

/// <summary>
/// Sign-in flows through the services AddNorvilio registers, against the cloud stand-in. A sign-in navigates the
/// main window on the Avalonia UI thread, so the real Lantern app of the host fixture is the ILanternApp; the return
/// URL only changes the fragment of its page.
/// </summary>
[Collection(LanternCollection.Name)]
public sealed class SignInTests(LanternHostFixture host, CloudServerFixture cloud) : IClassFixture<CloudServerFixture>, IDisposable
{
    private const string ReturnUrl = "http://localhost/#signed-in";
    private readonly string _folder = Directory.CreateTempSubdirectory("shell-").FullName;
    /// <summary>
    /// The first eight hex digits of a new GUID make the name unique per test, for example
    /// u3f9a0c1b.
    /// </summary>
    private readonly string _user = "u" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Every provider Start builds, so Dispose can release them all.
    /// </summary>
    private readonly List<ServiceProvider> _apps = [];

    // one run of the program: its services over the shared user data folder
    private ServiceProvider Start()
    {
        // The host fixture's app is registered as an instance singleton, so every run shares it.
        var services = new ServiceCollection().AddLogging().AddSingleton<ILanternApp>(host.App);
        services.AddNorvilioCloudClient(o => { o.Url = cloud.Url; o.AppId = 1; o.Version = new(1, 0); });
        // Every run in one test gets the same user data folder, so a later Start sees what an
        // earlier one left.
        services.AddNorvilio(new NorvilioUIOptions { UserDataFolder = _folder });
        var app = services.BuildServiceProvider();
        _apps.Add(app);
        return app;
    }

    /// <summary>
    /// Asks the AuthenticationStateProvider, as Blazor components would, and treats a null identity
    /// as signed out.
    /// </summary>
    private static async Task<bool> SignedIn(IServiceProvider app)
        => (await app.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity?.IsAuthenticated == true;

    /// <summary>
    /// Reads the access token kept in local storage; null means none is saved.
    /// </summary>
    private static async Task<string?> SavedToken(IServiceProvider app)
        => (await app.GetRequiredService<ILocalStorage>().GetAuthInfo()).AccessToken;

    /// <summary>
    /// Every sign-up in this class uses the same password and the fixed return URL.
    /// </summary>
    private Task SignUp(IServiceProvider app)
        => app.GetRequiredService<AuthStateService>().SignUpAsync(new AuthSignUpRequest { UserName = _user, Password = "pw-1", ReturnUrl = ReturnUrl });

    [Fact]
    public async Task Sign_up_signs_in_and_saves_the_token()
    {
        var app = Start();
        await SignUp(app);

        Assert.True(await SignedIn(app));
        Assert.Equal(_user, app.GetRequiredService<AuthState>().User.UserName);
        Assert.Equal("未付费", app.GetRequiredService<AuthState>().Subscription!.Name);
        Assert.NotNull(await SavedToken(app));
    }

    [Fact]
    public async Task Password_sign_in_refuses_a_wrong_password_and_takes_the_right_one()
    {
        // The account is created straight through the server client, so the app under test has not
        // signed in itself.
        await cloud.CreateClient().SignUpAsync(new AuthSignUpRequest { UserName = _user, Password = "pw-1" });
        var app = Start();
        var auth = app.GetRequiredService<AuthStateService>();

        // A wrong password must throw ApiException with the server's message and leave neither an
        // authenticated user nor a saved token.
        var ex = await Assert.ThrowsAsync<ApiException>(() => auth.SignInAsync(new AuthPassSignInRequest { UserName = _user, Password = "wrong" }));
        Assert.Equal("用户名或密码错误", ex.Message);
        Assert.False(await SignedIn(app));
        Assert.Null(await SavedToken(app));

        await auth.SignInAsync(new AuthPassSignInRequest { UserName = _user, Password = "pw-1", ReturnUrl = ReturnUrl });
        Assert.True(await SignedIn(app));
    }

    [Fact]
    public async Task Code_sign_in_uses_the_sent_code()
    {
        await cloud.CreateClient().SignUpAsync(new AuthSignUpRequest { UserName = _user, Password = "pw-1" });
        var app = Start();
        var auth = app.GetRequiredService<AuthStateService>();

        await auth.SendCodeAsync(_user, VerificationCodeType.SignIn);
        // The code is read back from the fixture's store; the null-forgiving operator relies on
        // SendCodeAsync having left one pending.
        await auth.SignInAsync(new AuthCodeSignInRequest { UserName = _user, ValidationCode = cloud.Store.PendingCode(_user)!, ReturnUrl = ReturnUrl });

        Assert.True(await SignedIn(app));
        Assert.Equal(_user, app.GetRequiredService<AuthState>().User.UserName);
    }

    [Fact]
    public async Task The_next_start_restores_the_saved_session()
    {
        // The first run only signs up; its provider stays alive until Dispose.
        await SignUp(Start());

        var next = Start();
        // Restoring on a new provider over the same folder is what brings back the first run's
        // sign-in.
        await next.RestoreSessionAsync();

        Assert.True(await SignedIn(next));
        Assert.Equal(_user, next.GetRequiredService<AuthState>().User.UserName);
    }

    [Fact]
    public async Task Sign_out_clears_the_saved_token_so_the_next_start_stays_signed_out()
    {
        var app = Start();
        await SignUp(app);

        await app.GetRequiredService<AuthStateService>().SignOutAsync();

        Assert.False(await SignedIn(app));
        Assert.Null(await SavedToken(app));
        // A fresh run after sign-out restores nothing, which shows the clearing was persisted.
        var next = Start();
        await next.RestoreSessionAsync();
        Assert.False(await SignedIn(next));
    }

    public void Dispose()
    {
        // Providers are disposed before the folder is deleted, since their services work over it.
        _apps.ForEach(x => x.Dispose());
        Directory.Delete(_folder, true);
    }
}

/// <summary>Avalonia runs once per process: every test class that needs the Lantern host shares this fixture.</summary>
[CollectionDefinition(Name)]
public sealed class LanternCollection : ICollectionFixture<LanternHostFixture>
{
    /// <summary>
    /// The Collection attribute on a test class names this constant to share one
    /// LanternHostFixture.
    /// </summary>
    public const string Name = "Lantern host";
}
