using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Stores;

namespace Norvilio.OmniMarket.Services;

/// <summary>
/// 矩阵页面对账号浏览器环境的操作。
/// </summary>
public class AutomaBrowserViewService<TAccount>(AutomaBrowserService<TAccount> browserService, AutomaTaskManager<TAccount> taskManager,
    AutomaDbContext<TAccount> db, AutomaState<TAccount> state, IDialogService dialogService, ISnackbar snackbar)
    where TAccount : AutomaAccount
{
    /// <summary>
    /// 确认后删除账号：取消其任务，关闭并删除浏览器环境，从数据库与状态中移除。
    /// </summary>
    public async Task DeleteEnvironmentAsync(IReadOnlyList<string> ids)
    {
        if (ids.Count == 0) return;
        if (await dialogService.ShowMessageBox("删除账号", $"确定删除选中的 {ids.Count} 个账号及其浏览器环境吗？", yesText: "删除", cancelText: "取消") != true)
        {
            return;
        }
        await taskManager.CancelAsync(x => x is IAutomaBrowserTask browserTask && ids.Contains(browserTask.Browser.Id));
        await browserService.RemoveBrowserAsync(ids);
        await db.Accounts.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync();
        await db.ImSenders.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync();
        foreach (var account in state.Accounts.Where(x => ids.Contains(x.Id)).ToList()) state.Accounts.Remove(account);
        foreach (var sender in state.ImSenders.Where(x => ids.Contains(x.Id)).ToList()) state.ImSenders.Remove(sender);
        state.AcceptChanges();
        snackbar.Add($"已删除 {ids.Count} 个账号", Severity.Success);
    }

    public async Task<AutomaAccountGroup> AddGroupAsync(string name)
    {
        var group = new AutomaAccountGroup { Name = name.Trim(), WhenCreated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        db.AccountGroups.Add(group);
        await db.SaveChangesAsync();
        state.AccountGroups.Add(group);
        state.AcceptChanges();
        return group;
    }

    /// <summary>
    /// 删除分组，其中的账号变为未分组。
    /// </summary>
    public async Task RemoveGroupAsync(int id)
    {
        await db.AccountGroups.Where(x => x.Id == id).ExecuteDeleteAsync();
        await SetGroupAsync([.. state.Accounts.Where(x => x.GroupId == id).Select(x => x.Id)], 0);
        foreach (var group in state.AccountGroups.Where(x => x.Id == id).ToList()) state.AccountGroups.Remove(group);
        state.AcceptChanges();
    }

    public Task SetGroupAsync(IReadOnlyCollection<string> ids, int groupId)
        => UpdateAccountsAsync(ids, x => x.GroupId = groupId, db.Accounts.Where(x => ids.Contains(x.Id)).ExecuteUpdateAsync(x => x.SetProperty(y => y.GroupId, groupId)));

    /// <summary>
    /// 设置账号的代理（0 为直连），浏览器下次打开时生效。
    /// </summary>
    public Task SetProxyAsync(IReadOnlyCollection<string> ids, int proxyId)
        => UpdateAccountsAsync(ids, x => x.ProxyId = proxyId, db.Accounts.Where(x => ids.Contains(x.Id)).ExecuteUpdateAsync(x => x.SetProperty(y => y.ProxyId, proxyId)));

    /// <summary>
    /// 置顶或取消置顶。
    /// </summary>
    public Task SetTopAsync(TAccount account, bool top)
    {
        var now = top ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : 0;
        return UpdateAccountsAsync([account.Id], x => (x.Top, x.WhenTopped) = (top, now),
            db.Accounts.Where(x => x.Id == account.Id).ExecuteUpdateAsync(x => x.SetProperty(y => y.Top, top).SetProperty(y => y.WhenTopped, now)));
    }

    private async Task UpdateAccountsAsync(IReadOnlyCollection<string> ids, Action<TAccount> update, Task<int> save)
    {
        await save;
        foreach (var account in state.Accounts.Where(x => ids.Contains(x.Id))) update(account);
        state.AcceptChanges();
    }
}
