/*
 * Base browser service for a module. It keeps one AutomaBrowser per account Id in a concurrent
 * dictionary and acts as their host. It supplies environment options, the proxy provider and the
 * simulator manager, and mirrors window open or close into each account's BrowserStatus in the
 * shared state. The database-backed subclass saves new accounts to the module database first, then
 * appends them to the state and registers their browsers. Removing a browser closes its window and
 * deletes its user data folder.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Lantern.AsService;
using Microsoft.EntityFrameworkCore;
using Norvilio.Automation;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Stores;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Automation;

/// <summary>
/// 模块账号的浏览器：每个账号一个 <see cref="AutomaBrowser"/>。
/// </summary>
public abstract class AutomaBrowserService<TAccount> : IAutomaBrowserHost where TAccount : AutomaAccount
{
    /// <summary>
    /// Keyed by account Id; filled by AddBrowser and emptied by RemoveBrowserAsync.
    /// </summary>
    private readonly ConcurrentDictionary<string, AutomaBrowser> _browsers = new();

    protected AutomaBrowserService(AutomaBrowserEnvOptions envOptions, AutomaState<TAccount> state, IActionDispatcher dispatcher,
        IAutomaProxyProvider proxyProvider, IBrowserSimulatorManager browserManager, IServiceProvider services)
    {
        (EnvOptions, State, Dispatcher, ProxyProvider, BrowserManager, Services) = (envOptions, state, dispatcher, proxyProvider, browserManager, services);
    }

    public AutomaBrowserEnvOptions EnvOptions { get; }

    protected AutomaState<TAccount> State { get; }

    protected IActionDispatcher Dispatcher { get; }

    protected IAutomaProxyProvider ProxyProvider { get; }

    protected IBrowserSimulatorManager BrowserManager { get; }

    protected IServiceProvider Services { get; }

    IAutomaProxyProvider IAutomaBrowserHost.ProxyProvider => ProxyProvider;

    IBrowserSimulatorManager IAutomaBrowserHost.BrowserManager => BrowserManager;

    /// <summary>
    /// Throws KeyNotFoundException when no browser exists for the Id.
    /// </summary>
    public AutomaBrowser FindBrowser(string accountId)
        => _browsers.TryGetValue(accountId, out var browser) ? browser : throw new KeyNotFoundException($"账号 {accountId} 的浏览器不存在");

    public bool TryFindBrowser(string accountId, [NotNullWhen(true)] out AutomaBrowser? browser)
        => _browsers.TryGetValue(accountId, out browser);

    public void AddBrowser(IEnumerable<TAccount> accounts)
    {
        foreach (var account in accounts)
        {
            // TryAdd keeps an existing browser for a duplicate Id, so the first account object
            // stays attached.
            _browsers.TryAdd(account.Id, new AutomaBrowser(this, account));
        }
    }

    public abstract Task CreateBrowserAsync(TAccount account);

    public abstract Task CreateBrowserAsync(IEnumerable<TAccount> accounts);

    /// <summary>
    /// 关闭并删除账号的浏览器环境（用户数据目录）。
    /// </summary>
    public async Task RemoveBrowserAsync(IEnumerable<string> accountIds)
    {
        foreach (var id in accountIds)
        {
            // Ids without a browser are skipped; removal from the map happens before closing, so
            // lookups stop finding it right away.
            if (!_browsers.TryRemove(id, out var browser)) continue;
            // Closed first so the window no longer holds the folder, which is opened with
            // exclusive access.
            await browser.CloseAsync();
            try
            {
                if (Directory.Exists(browser.UserDataFolder)) Directory.Delete(browser.UserDataFolder, true);
            }
            catch (IOException)
            {
                // 浏览器进程还占用着文件时留下目录
            }
        }
    }

    /// <summary>
    /// If the account is no longer in the state, the status change is dropped.
    /// </summary>
    void IAutomaBrowserHost.OnBrowserStatusChanged(AutomaBrowser browser, AutomaBrowserStatus status)
    {
        if (State.FindAccount(browser.Id) is { } account)
        {
            account.BrowserStatus = status;
            State.AcceptChanges();
        }
    }
}

/// <summary>
/// 账号保存在模块数据库中的浏览器服务。
/// </summary>
public abstract class AutomaBrowserService<TAccount, TDbContext>(AutomaBrowserEnvOptions envOptions, AutomaState<TAccount> state,
    IDbContextFactory<TDbContext> dbFactory, IActionDispatcher dispatcher, IAutomaProxyProvider proxyProvider,
    IBrowserSimulatorManager browserManager, IServiceProvider services)
    : AutomaBrowserService<TAccount>(envOptions, state, dispatcher, proxyProvider, browserManager, services)
    where TAccount : AutomaAccount
    where TDbContext : AutomaDbContext<TAccount>
{
    protected IDbContextFactory<TDbContext> DbFactory { get; } = dbFactory;

    /// <summary>
    /// 数据库中是否已有该账号。
    /// </summary>
    protected virtual Task<bool> ExistAsync(TDbContext db, TAccount account) => db.Accounts.AnyAsync(x => x.Id == account.Id);

    /// <summary>
    /// 新建一个账号的浏览器并打开窗口，供手动登录。
    /// </summary>
    public override async Task CreateBrowserAsync(TAccount account)
    {
        // Zero added means the Id is already in the database or state; no browser is created and
        // this throws.
        if (await AddAccountsAsync([account]) == 0)
        {
            throw new InvalidOperationException("账号已存在");
        }
        // Shows the new window so the user can log in by hand.
        await FindBrowser(account.Id).ShowAsync();
    }

    /// <summary>
    /// 新建多个账号的浏览器，已存在的账号跳过。
    /// </summary>
    public override Task CreateBrowserAsync(IEnumerable<TAccount> accounts) => AddAccountsAsync(accounts);

    /// <summary>
    /// Returns how many accounts were added. An account is skipped if the database has its Id or an
    /// earlier one in the same batch does: Ids a, b, a with a already stored add only b.
    /// </summary>
    private async Task<int> AddAccountsAsync(IEnumerable<TAccount> accounts)
    {
        List<TAccount> added = [];
        await using (var db = await DbFactory.CreateDbContextAsync())
        {
            foreach (var account in accounts)
            {
                if (!await ExistAsync(db, account) && added.All(x => x.Id != account.Id))
                {
                    added.Add(account);
                }
            }
            // Saving before touching state means a database failure leaves the state and browsers
            // unchanged.
            db.AddRange(added);
            await db.SaveChangesAsync();
        }
        // Only after the save succeeds are the accounts added to the shared state and given
        // browsers.
        State.Accounts.AddRange(added);
        State.AcceptChanges();
        AddBrowser(added);
        return added.Count;
    }
}
