/*
 * Loads sessions at startup and supplies embedded browser settings for them. StartAsync creates
 * the database if it is missing and copies every session, untracked, into the shared state. It
 * then subscribes to successful sign-in events, and if the user is already signed in, it opens the
 * always-on sessions at once.
 */
using Lantern;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Automation;
using Norvilio.Cloud.Components.Actions;
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket.Services;
using Norvilio.OmniMarket.Windows;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Aggregation.Services;

/// <summary>
/// 随应用启动：读取会话，登录且订阅含社媒聚合模块后打开始终在线的会话；给出会话浏览器的环境。
/// </summary>
internal class AggregationBrowserService(string path, IServiceProvider services, AggregationState state, AuthState auth,
    IActionDispatcher dispatcher, IAutomaProxyProvider proxies) : INorvilioService, IEmbedBrowserProvider
{
    public const string Module = "aggregation";

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // A scope is needed because the DbContext is scoped while this service is a singleton.
        await using (var scope = services.CreateAsyncScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AggregationDbContext>();
            await db.Database.EnsureCreatedAsync(cancellationToken);
            state.Accounts.AddRange(await db.Accounts.AsNoTracking().ToListAsync(cancellationToken));
            state.AcceptChanges();
        }
        // Because of this subscription, each later successful sign-in also opens the always-on
        // sessions.
        dispatcher.Subscribe(typeof(AuthSignInEvent), ActionDispatchStatus.Success, (_, _) => StartAlwaysOnAsync());
        if (auth.IsAuthenticated)
        {
            await StartAlwaysOnAsync();
        }
    }

    private async Task StartAlwaysOnAsync()
    {
        // Nothing opens when there is no subscription or the aggregation module is missing or
        // expired.
        if (auth.Subscription?.HasModulePermission(Module) != true) return;
        var browsers = ((EmbedBlazorWindow)services.GetRequiredService<ILanternApp>().MainWindow).Browsers;
        foreach (var account in state.Accounts.Where(x => x.AlwaysOn).ToList())
        {
            await browsers.OpenAsync(account.Id);
        }
    }

    public EmbedBrowserOptions? GetBrowserOptions(string id)
        => state.Accounts.FirstOrDefault(x => x.Id == id) is { } account
            ? new EmbedBrowserOptions
            {
                UserDataFolder = Path.Combine(path, "Browsers", account.BrowserId ?? account.Id),
                StartUrl = AggregationBrowserFactory.GetAppUrl(account.App),
                Proxy = proxies.GetProxy(account.GetProxyId())?.Address,
            }
            : null;
}
