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
        await taskManager.CancelAsync(x => x is IAutomaBrowserTask t && ids.Contains(t.Browser.Id));
        await browserService.RemoveBrowserAsync(ids);
        await db.Accounts.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync();
        await db.ImSenders.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync();
        foreach (var account in state.Accounts.Where(x => ids.Contains(x.Id)).ToList()) state.Accounts.Remove(account);
        foreach (var sender in state.ImSenders.Where(x => ids.Contains(x.Id)).ToList()) state.ImSenders.Remove(sender);
        state.AcceptChanges();
        snackbar.Add($"已删除 {ids.Count} 个账号", Severity.Success);
    }
}
