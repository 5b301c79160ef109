/*
 * Base class for automation tasks that run inside an account's browser. RunCoreAsync acquires a
 * lease on the browser, exposes the lease's simulator through Simulator and then calls
 * ExecuteAsync. Helpers built on that simulator update and persist the account, download an avatar
 * using the page's session, capture screenshots through the DevTools protocol and drive a Google
 * sign-in page. Simulator is assigned only inside RunCoreAsync, so these helpers work only from
 * code that runs under ExecuteAsync while the lease is held.
 */
using System.Text.Json;
using Lantern.AsService;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Cloud.Client;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Stores;

namespace Norvilio.OmniMarket.Automation;

/// <summary>
/// 在账号的浏览器中执行的任务；同一浏览器同时只执行一个任务。
/// </summary>
public abstract class AutomaBrowserTask<TAccount, TDbContext>(AutomaBrowser browser) : AutomaTask<TAccount, TDbContext>, IAutomaBrowserTask
    where TAccount : AutomaAccount
    where TDbContext : AutomaDbContext<TAccount>
{
    public AutomaBrowser Browser { get; } = browser;

    /// <summary>
    /// This is not cached: every read asks the browser's state again, so it returns whatever
    /// account object the state currently holds.
    /// </summary>
    public TAccount Account => Browser.GetState<TAccount>();

    /// <summary>
    /// This stays null until RunCoreAsync assigns it from the lease; default! only silences the
    /// nullable warning.
    /// </summary>
    protected BrowserSimulator Simulator { get; private set; } = default!;

    protected CloudClient CloudService => Services.GetRequiredService<CloudClient>();

    protected override async Task RunCoreAsync()
    {
        // With await using, the lease is disposed when ExecuteAsync completes or throws.
        await using var lease = await Browser.AcquireAsync(Cancellation);
        Simulator = lease.Simulator;
        await ExecuteAsync();
    }

    /// <summary>
    /// 修改账号并保存到数据库与状态。
    /// </summary>
    protected async Task<TAccount> UpdateAccountAsync(Action<TAccount> update)
    {
        var account = Account;
        // The delegate runs on the object returned by Account, and that same object is then
        // attached and saved below.
        update(account);
        // Unix time in milliseconds, for example 1700000000000 for a time in late 2023.
        account.WhenUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // A short-lived context comes from the factory on each call. EF Core's Update attaches the
        // account with every property marked modified, so the whole row is written.
        await using (var db = await Services.GetRequiredService<IDbContextFactory<TDbContext>>().CreateDbContextAsync(Cancellation))
        {
            db.Update(account);
            await db.SaveChangesAsync(Cancellation);
        }
        // This is reached only after SaveChangesAsync succeeds; if the save throws, the state's
        // changes are not accepted.
        Services.GetRequiredService<AutomaState<TAccount>>().AcceptChanges();
        return account;
    }

    /// <summary>
    /// 以浏览器的会话下载头像，保存为账号的头像文件。
    /// </summary>
    protected async Task SaveAvatarAsync(string url)
    {
        // The fetch runs in the page with credentials included, so the browser's own cookies go
        // with the request. A non-OK response resolves to null; an OK body is read as a data URL
        // such as "data:image/png;base64,iVBO...". Serializing the URL as a JSON string keeps
        // quotes inside it from breaking the script.
        var data = await Simulator.EvaluateAsync<string?>($$"""
            fetch({{JsonSerializer.Serialize(url)}}, { credentials: 'include' })
                .then(r => r.ok ? r.blob() : null)
                .then(b => b && new Promise(resolve => { const reader = new FileReader(); reader.onload = () => resolve(reader.result); reader.readAsDataURL(b); }))
            """);
        // Null or empty means the response failed its status check, and no file is written.
        if (string.IsNullOrEmpty(data)) return;
        // The avatar URL is a file URI, and LocalPath converts it into a disk path.
        var path = new Uri(Account.GetAvatarUrl()).LocalPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Only the part after the first comma is decoded, which drops the "data:...;base64,"
        // header. For example, "data:image/png;base64,iVBO" decodes "iVBO". If there is no comma,
        // IndexOf returns -1, the +1 gives 0, and the whole string is decoded.
        await File.WriteAllBytesAsync(path, Convert.FromBase64String(data[(data.IndexOf(',') + 1)..]), Cancellation);
    }

    /// <summary>
    /// 在后台保存当前页面的截图为账号的截图文件。
    /// </summary>
    /// <param name="fullPage">截取整个页面，而不只是可见部分</param>
    protected void Screenshot(bool fullPage)
    {
        // The path is read before Task.Run, while still on the caller.
        var path = new Uri(Account.GetScreenshotUrl()).LocalPath;
        // The method returns at once; the caller neither waits for the capture nor sees its
        // outcome.
        _ = Task.Run(async () =>
        {
            // captureBeyondViewport is written as the JSON literal true or false, depending on
            // fullPage.
            var result = await Simulator.CallDevToolsProtocolMethodAsync("Page.captureScreenshot",
                $$"""{"format":"png","captureBeyondViewport":{{(fullPage ? "true" : "false")}}}""");
            using var json = JsonDocument.Parse(result);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The protocol result carries the base64 PNG in its "data" property. No cancellation
            // token is passed to this write.
            await File.WriteAllBytesAsync(path, Convert.FromBase64String(json.RootElement.GetProperty("data").GetString()!));
        });
    }

    protected Task EnsureSelectorAndSimulateClickAsync(string selector) => Simulator.WaitForSelectorAndClickAsync(selector, Cancellation);

    /// <summary>
    /// 在 Google 登录页面输入账号与密码，直到回到来源网站；Google 已登录时直接返回。
    /// </summary>
    protected async Task LoginGoogleAccountAsync(string user, string password)
    {
        const string identifier = "#identifierId", passwd = "input[type=password][name=Passwd]";
        bool onGoogle = false, userSent = false, passwordSent = false;
        // The loop polls every 500 ms for at most one minute. Because the delay is the loop's
        // step, the first check runs immediately.
        for (var deadline = DateTime.UtcNow.AddMinutes(1); DateTime.UtcNow < deadline; await Task.Delay(500, Cancellation))
        {
            // Until a Google accounts URL is seen, the loop only waits. After one has been seen, a
            // URL outside Google counts as finished and returns. If Google is never reached, the
            // loop keeps waiting until the deadline.
            if ((await Simulator.UrlAsync()).StartsWith("https://accounts.google.com/"))
            {
                onGoogle = true;
            }
            else if (onGoogle)
            {
                return;
            }
            else
            {
                continue;
            }
            // Text in the assertive live region is treated as the page's error and ends the
            // sign-in with that message.
            var error = await Simulator.GetInnerTextAsync("div[aria-live=assertive]");
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new Exception(error.Trim());
            }
            // Each field is sent at most once; the flags stop the same value being retyped on
            // later polls while the page changes. The password field is checked only when the user
            // name branch does not run.
            if (!userSent && await Simulator.IsVisibleAsync(identifier))
            {
                await Simulator.SimulateInsertTextAsync(identifier, user, Cancellation);
                await Simulator.SimulateClickAsync("#identifierNext button", Cancellation);
                userSent = true;
            }
            else if (!passwordSent && await Simulator.IsVisibleAsync(passwd))
            {
                await Simulator.SimulateInsertTextAsync(passwd, password, Cancellation);
                await Simulator.SimulateClickAsync("#passwordNext button", Cancellation);
                passwordSent = true;
            }
        }
        // Reached when a minute passes, either without reaching Google or without leaving it
        // again.
        throw new TimeoutException("Google 账号登录超时");
    }
}

/// <summary>
/// 在账号浏览器中执行的任务。
/// </summary>
public interface IAutomaBrowserTask
{
    /// <summary>
    /// Exposes a task's browser without the generic account and context parameters.
    /// </summary>
    AutomaBrowser Browser { get; }
}
