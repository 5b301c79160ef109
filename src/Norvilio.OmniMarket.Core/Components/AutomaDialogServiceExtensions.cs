using MudBlazor;
using Norvilio.Automation;

namespace Norvilio.OmniMarket.Components;

/// <summary>
/// 选择账号对话框的选项。
/// </summary>
public class AccountSelectOptions<TAccount> where TAccount : AutomaAccount
{
    public string? Title { get; set; }

    /// <summary>
    /// 只列出该状态的账号，null（default）为任意状态。
    /// </summary>
    public AutomaAccountStatus? AccountStatus { get; set; }

    /// <summary>
    /// 列出已停用的账号。
    /// </summary>
    public bool AllowSuspended { get; set; }

    public bool HiddenCookieColumn { get; set; }

    public IEnumerable<TAccount> Accounts { get; set; } = [];

    public IEnumerable<AutomaAccountGroup>? Groups { get; set; }
}

public static class AutomaDialogServiceExtensions
{
    /// <summary>
    /// 选择账号，取消时为 null。
    /// </summary>
    public static async Task<IReadOnlyList<TAccount>?> ShowAccountSelectDialogAsync<TAccount>(this IDialogService dialogService, AccountSelectOptions<TAccount> options)
        where TAccount : AutomaAccount
    {
        var dialog = await dialogService.ShowAsync<AccountSelectDialog<TAccount>>(options.Title ?? "选择账号",
            new DialogParameters<AccountSelectDialog<TAccount>> { { x => x.Options, options } },
            new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        return await dialog.Result is { Canceled: false, Data: IReadOnlyList<TAccount> accounts } ? accounts : null;
    }

    /// <summary>
    /// 矩阵设置：同时运行的浏览器任务数量。保存时返回 true。
    /// </summary>
    public static async Task<bool> ShowBrowserEnvironmentSettingDialogAsync<TAccount>(this IDialogService dialogService, string title)
        where TAccount : AutomaAccount
    {
        var dialog = await dialogService.ShowAsync<BrowserEnvironmentSettingDialog<TAccount>>(title, new DialogOptions { MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
        return await dialog.Result is { Canceled: false };
    }
}
