/*
 * Exercises the Aggregation module end to end through bUnit. A single service collection serves
 * both the rendered components and a real Lantern window. Sessions are added by dispatching
 * BrowserImportCommand or through the UI, then checked in three places: the rendered markup, the
 * AggregationState accounts and the rows of AggregationDbContext. Some effects finish off the
 * renderer thread, so the tests wait by retrying assertions or polling instead of reading results
 * at once.
 */
using System.Net;
using System.Net.Sockets;
using AngleSharp.Dom;
using Avalonia.Threading;
using Bunit;
using Lantern;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using MudBlazor;
using Norvilio.Automation;
using Norvilio.Cloud;
using Norvilio.Cloud.Components.Actions;
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket;
using Norvilio.OmniMarket.Aggregation;
using Norvilio.OmniMarket.Aggregation.Actions;
using Norvilio.OmniMarket.Aggregation.Components;
using Norvilio.OmniMarket.Aggregation.Components.Dialogs;
using Norvilio.OmniMarket.Aggregation.Components.Shared;
using Norvilio.OmniMarket.Aggregation.Services;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Windows;
using Norvilio.Tests.Shell;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.Tests.Aggregation;

/// <summary>
/// The Aggregation jobs through its components, commands and services, over a temporary user data folder. The main
/// window is an EmbedBlazorWindow made (not shown) on the Lantern host's UI thread; a selected session opens a
/// headless Chromium. The subscription is set paid here, in test code: the cloud stand-in grants no module.
/// </summary>
[Collection(LanternCollection.Name)]
public sealed class AggregationTests : IAsyncLifetime
{
    /// <summary>
    /// Owns the service provider; the window, the services and the rendered providers all come from
    /// it.
    /// </summary>
    private readonly BunitContext _ctx = new();
    /// <summary>
    /// A fresh folder per test instance, holding the database and each session's Chromium profile,
    /// deleted in DisposeAsync.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("aggregation-").FullName;
    private readonly TestApp _app = new();
    /// <summary>
    /// Menus and dialogs opened by a component render inside these providers, so the tests look for
    /// menu items and dialog buttons here and not in the component itself.
    /// </summary>
    private IRenderedComponent<MudPopoverProvider> _popovers = null!;
    private IRenderedComponent<MudDialogProvider> _dialogs = null!;

    private EmbedBrowserPanel Browsers => _app.Window.Browsers;

    private AggregationState State => _ctx.Services.GetRequiredService<AggregationState>();

    /// <summary>
    /// Services must be registered before anything resolves them; the subscription is set paid
    /// before the window and the browser service start, and the window is built on the Avalonia UI
    /// thread because it is a UI object.
    /// </summary>
    public async Task InitializeAsync()
    {
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _ctx.Services.AddLogging().AddSingleton<IFileProvider>(new NullFileProvider()).AddSingleton<ILanternApp>(_app)
            .AddNorvilio(new NorvilioUIOptions { UserDataFolder = _folder }).AddNorvilioProxyServer(_folder).AddNorvilioAggregation(_folder);
        SetPaid(true);
        _app.Window = await Dispatcher.UIThread.InvokeAsync(() => new EmbedBlazorWindow(new(), _ctx.Services, typeof(Main), "app"));
        await _ctx.Services.GetRequiredService<AggregationBrowserService>().StartAsync(default);
        _popovers = _ctx.Render<MudPopoverProvider>();
        _dialogs = _ctx.Render<MudDialogProvider>();
    }

    /// <summary>
    /// Paid gives an aggregation module that expires in a day; unpaid gives an empty module list,
    /// with the user still signed in.
    /// </summary>
    private void SetPaid(bool paid)
    {
        var auth = _ctx.Services.GetRequiredService<AuthState>();
        auth.IsAuthenticated = true;
        auth.Subscription = new AppSubscriptionInfo
        {
            Name = "测试",
            Modules = paid ? [new AppModuleInfo { Name = "aggregation", ExpirationTime = DateTimeOffset.UtcNow.AddDays(1) }] : [],
        };
    }

    /// <summary>
    /// Each session is independent; the returned object is the one handed to the command, and the
    /// tests read its Id afterwards.
    /// </summary>
    private async Task<AggregationAccount> AddAsync(string app, string alias, bool alwaysOn = false, int proxyId = 0)
    {
        var account = new AggregationAccount { Independent = true, Alias = alias, AlwaysOn = alwaysOn, ProxyId = proxyId };
        await _ctx.Services.GetRequiredService<IActionDispatcher>().Dispatch(new BrowserImportCommand(app, [account]));
        return account;
    }

    /// <summary>
    /// A new scope and AsNoTracking read what is stored, not the instances kept in
    /// AggregationState.
    /// </summary>
    private async Task<List<AggregationAccount>> StoredAsync()
    {
        await using var scope = _ctx.Services.CreateAsyncScope();
        return await scope.ServiceProvider.GetRequiredService<AggregationDbContext>().Accounts.AsNoTracking().ToListAsync();
    }

    // finds and triggers in one turn of the renderer: the browser panel's calls finish on other threads and re-render
    private static async Task OnAsync<T>(IRenderedComponent<T> cut, string selector, Func<IElement, bool> match, Action<IElement> trigger)
        where T : Microsoft.AspNetCore.Components.IComponent
    {
        // The wait only proves that a match has rendered; the element is found again inside
        // InvokeAsync because the markup may re-render between the two lookups.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(selector), x => match(x)));
        await cut.InvokeAsync(() => trigger(cut.FindAll(selector).First(match)));
    }

    /// <summary>
    /// Contains("") is true for any text, so an empty text clicks the first element that matches
    /// the selector.
    /// </summary>
    private static Task ClickAsync<T>(IRenderedComponent<T> cut, string selector, string text) where T : Microsoft.AspNetCore.Components.IComponent
        => OnAsync(cut, selector, x => x.TextContent.Trim().Contains(text), x => x.Click());

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        // Polls every 100 ms for up to 300 tries, about 30 seconds; the last assert makes a
        // timeout fail the test.
        for (var i = 0; i < 300 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    [Fact]
    public async Task Add_stores_an_independent_session_of_the_app_and_lists_it()
    {
        var list = _ctx.Render<BrowserListView>();

        // The empty text picks the first icon button of the list, the one that opens the add menu.
        await ClickAsync(list, "button.mud-icon-button", "");
        await ClickAsync(_popovers, ".mud-menu-item", "添加TikTok矩阵号");
        // The input is found by the label text of its enclosing MudBlazor input control.
        await OnAsync(_dialogs, "input", x => x.Closest(".mud-input-control")!.TextContent.Contains("备注名"), x => x.Change("客服一号"));
        await ClickAsync(_dialogs, "button", "添加");

        list.WaitForAssertion(() => Assert.Contains("客服一号", list.Markup));
        var stored = Assert.Single(await StoredAsync());
        // Choosing the TikTok entry stores app "tiktok", and an independent session's BrowserId
        // equals its own Id.
        Assert.Equal(("tiktok", true, stored.Id), (stored.App, stored.Independent, stored.BrowserId));
        // WhenCreated is stored in Unix seconds and must fall within the last minute.
        Assert.InRange(stored.WhenCreated, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    [Fact]
    public async Task List_filters_by_app_and_by_a_search_that_ignores_case()
    {
        await AddAsync("tiktok", "Alice");
        await AddAsync("facebook", "Bob");
        var list = _ctx.Render<BrowserListView>();
        // App filter buttons are taken by index: index 2 shows only Bob's facebook session, and
        // index 0 brings Alice back before the search.
        IElement App(int index) => list.FindAll("div[style*='min-height:52px'] button")[index];

        await list.InvokeAsync(() => App(2).Click());
        Assert.Contains("Bob", list.Markup);
        Assert.DoesNotContain("Alice", list.Markup);

        await list.InvokeAsync(() => App(0).Click());
        await list.InvokeAsync(() => list.Find("input").Input("alice"));
        // The filtered list renders asynchronously, so the assertion retries for up to 5 seconds.
        list.WaitForAssertion(() => Assert.DoesNotContain("Bob", list.Markup), TimeSpan.FromSeconds(5));
        Assert.Contains("Alice", list.Markup);
    }

    [Fact]
    public async Task Remove_asks_for_confirmation_then_deletes_the_session()
    {
        await AddAsync("tiktok", "Alice");
        var bob = await AddAsync("x", "Bob");
        var list = _ctx.Render<BrowserListView>();

        // Clicks the menu button inside Bob's row, which opens that row's popover menu.
        await OnAsync(list, ".mud-list-item", x => x.TextContent.Contains("Bob"), x => x.QuerySelector("button")!.Click());
        await ClickAsync(_popovers, ".mud-menu-item", "删除");
        await ClickAsync(_dialogs, "button", "确定");

        list.WaitForAssertion(() => Assert.DoesNotContain("Bob", list.Markup));
        Assert.Equal("Alice", Assert.Single(await StoredAsync()).Alias);
        // Removal must reach both the database and the in-memory account list.
        Assert.DoesNotContain(State.Accounts, x => x.Id == bob.Id);
    }

    [Fact]
    public async Task Batch_remove_deletes_the_sessions_chosen_in_the_selector()
    {
        await AddAsync("tiktok", "Alice");
        await AddAsync("whatsapp", "Bob");
        await AddAsync("telegram", "Carol");
        var list = _ctx.Render<BrowserListView>();

        await ClickAsync(list, "button.mud-icon-button", "");
        await ClickAsync(_popovers, ".mud-menu-item", "批量删除");
        await ClickAsync(_dialogs, "tbody tr", "Alice");
        await ClickAsync(_dialogs, "tbody tr", "Bob");
        await ClickAsync(_dialogs, "button", "确定");

        // Batch removal finishes asynchronously, so the state count is polled before the store is
        // read.
        await WaitUntilAsync(() => State.Accounts.Count == 1);
        Assert.Equal("Carol", Assert.Single(await StoredAsync()).Alias);
        list.WaitForAssertion(() => Assert.DoesNotContain("Alice", list.Markup));
    }

    [Fact]
    public async Task Selector_adds_a_clicked_session_to_the_ones_passed_in_as_selected()
    {
        await AddAsync("tiktok", "Alice");
        await AddAsync("whatsapp", "Bob");
        // The dialog is shown inside the renderer with Alice passed in as already selected; Bob is
        // clicked afterwards.
        var dialog = await _dialogs.InvokeAsync(() => _ctx.Services.GetRequiredService<IDialogService>().ShowAsync<BrowserSelectorDialog>("选择",
            new DialogParameters<BrowserSelectorDialog> { { x => x.Accounts, State.Accounts }, { x => x.Value, [State.Accounts.Single(x => x.Alias == "Alice")] } }));

        await ClickAsync(_dialogs, "tbody tr", "Bob");
        await ClickAsync(_dialogs, "button", "确定");

        // The result data is a HashSet, ordered here so the comparison does not depend on set
        // order.
        Assert.Equal(["Alice", "Bob"], ((HashSet<AggregationAccount>)(await dialog.Result)!.Data!).Select(x => x.Alias).Order());
    }

    [Fact]
    public async Task Selecting_a_session_opens_the_app_in_its_own_profile_through_its_proxy()
    {
        // Port 0 takes a free port; the listener only reads the first line of each connection and
        // never answers, acting as the session's proxy.
        using var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        _ctx.Services.GetRequiredService<AppState>().Proxies.Add(new AutomaProxyInfo { Id = 7, Name = "代理", Address = $"http://{proxy.LocalEndpoint}" });
        var alice = await AddAsync("instagram", "Alice", proxyId: 7);
        var page = _ctx.Render<Main>();

        await ClickAsync(page, ".mud-list-item", "Alice");

        string? request = null;
        // Chromium may open other connections through the proxy first, so connections are read
        // until one tunnels to Instagram, each waited on for up to 30 seconds.
        while (request?.StartsWith("CONNECT www.instagram.com:443 ") != true)
        {
            using var client = await proxy.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30));
            request = await new StreamReader(client.GetStream()).ReadLineAsync();
        }
        // The profile's Default folder shows Chromium ran with the session's own user data folder.
        Assert.True(Directory.Exists(Path.Combine(_folder, "Aggregation", "Browsers", alice.Id, "Default")));
        Assert.Equal(alice.Id, Browsers.SelectedItem);
        Assert.Equal(EmbedBrowserState.Online, Browsers.GetBrowserState(alice.Id));
        Assert.Contains("始终保持在线", page.Markup);
    }

    [Fact]
    public async Task Always_on_switch_is_saved()
    {
        await AddAsync("x", "Alice");
        var page = _ctx.Render<Main>();

        await ClickAsync(page, ".mud-list-item", "Alice");
        // The Always-on switch is the only one on the page, so any match works.
        await OnAsync(page, ".mud-switch input", _ => true, x => x.Change(true));

        // Each poll blocks on a new read of the database until the stored flag turns true.
        await WaitUntilAsync(() => StoredAsync().Result.Single().AlwaysOn);
    }

    [Fact]
    public async Task Always_on_sessions_start_when_a_user_with_the_module_signs_in()
    {
        var alice = await AddAsync("whatsapp", "Alice", alwaysOn: true);
        var bob = await AddAsync("whatsapp", "Bob");
        var dispatcher = _ctx.Services.GetRequiredService<IActionDispatcher>();

        // An unpaid sign-in must start nothing; a fixed half-second wait stands in for "nothing
        // happened".
        SetPaid(false);
        dispatcher.Notify(AuthSignInEvent.Default);
        await Task.Delay(500);
        Assert.Equal(EmbedBrowserState.Offline, Browsers.GetBrowserState(alice.Id));

        SetPaid(true);
        dispatcher.Notify(AuthSignInEvent.Default);
        await WaitUntilAsync(() => Browsers.GetBrowserState(alice.Id) == EmbedBrowserState.Online);
        // Only sessions marked always on start on sign-in; Bob stays offline.
        Assert.Equal(EmbedBrowserState.Offline, Browsers.GetBrowserState(bob.Id));
    }

    public async Task DisposeAsync()
    {
        // Browsers close before the services they use are disposed.
        foreach (var account in State.Accounts.ToList()) await Browsers.CloseAsync(account.Id);
        await _ctx.DisposeAsync();
        await Dispatcher.UIThread.InvokeAsync(_app.Window.Close);
        try { Directory.Delete(_folder, true); } catch (IOException) { } // Chromium may still be writing its profile
    }

    /// <summary>
    /// Supplies the window made in InitializeAsync as the app's main window; AppStartup is an
    /// already-canceled token.
    /// </summary>
    private sealed class TestApp : ILanternApp
    {
        public EmbedBlazorWindow Window { get; set; } = null!;

        public IBrowserWindow MainWindow => Window;

        public CancellationToken AppStartup => new(true);
    }
}
