/*
 * Serves the UI around aggregation sessions. A static table maps app keys to titles and web URLs,
 * and a dialog returns the session to add. A proxy change updates the matching independent session
 * in the state, then calls SaveChangesAsync and AcceptChanges.
 */
using MudBlazor;
using Norvilio.OmniMarket.Aggregation.Components.Dialogs;

namespace Norvilio.OmniMarket.Aggregation.Services;

/// <summary>
/// 会话与平台模块：选择要添加的会话、查找关联的账号、设置代理。
/// 本项目没有平台模块（TikTok、Facebook 等），所以只能添加独立会话，也找不到关联的账号。
/// </summary>
public class AggregationBrowserFactory(IDialogService dialogService, AggregationState state, AggregationDbContext db)
{
    private static readonly Dictionary<string, (string Title, string Url)> Apps = new()
    {
        ["tiktok"] = ("TikTok", "https://www.tiktok.com/"),
        ["facebook"] = ("Facebook", "https://www.facebook.com/"),
        ["instagram"] = ("Instagram", "https://www.instagram.com/"),
        ["whatsapp"] = ("WhatsApp", "https://web.whatsapp.com/"),
        ["telegram"] = ("Telegram", "https://web.telegram.org/"),
        ["x"] = ("Twitter", "https://x.com/"),
    };

    /// <summary>
    /// An unknown key falls back to the key itself, so GetAppTitle("line") returns "line".
    /// </summary>
    public static string GetAppTitle(string app) => Apps.TryGetValue(app, out var x) ? x.Title : app;

    /// <summary>
    /// 应用网页版的地址，独立会话打开它。
    /// </summary>
    internal static string GetAppUrl(string app) => Apps[app].Url;

    /// <summary>
    /// 选择要添加的会话；取消时为 null。
    /// </summary>
    public async Task<IReadOnlyList<AggregationAccount>?> ShowBrowserSelectDialog(string app)
    {
        var dialog = await dialogService.ShowAsync<BrowserAddDialog>($"添加{GetAppTitle(app)}会话",
            new DialogParameters<BrowserAddDialog> { { x => x.App, app } }, new DialogOptions { MaxWidth = MaxWidth.ExtraSmall });
        // Only a result that is not cancelled and whose data is an AggregationAccount becomes a
        // one-item list; every other result gives null.
        return await dialog.Result is { Canceled: false, Data: AggregationAccount account } ? [account] : null;
    }

    /// <summary>
    /// 会话关联的平台模块账号；没有平台模块，找不到。
    /// </summary>
    public AutomaAccount? FindAccount(string app, string? browserId) => null;

    /// <summary>
    /// 设置代理：独立会话保存在会话上；关联账号的代理属于平台模块（没有）。
    /// </summary>
    public async Task<bool> SetProxyAsync(string app, string? browserId, int proxyId)
    {
        // Only independent sessions match, by app and BrowserId, and the method returns false when
        // none does.
        var account = state.Accounts.FirstOrDefault(x => x.Independent && x.App == app && x.BrowserId == browserId);
        if (account == null) return false;
        account.ProxyId = proxyId;
        await db.SaveChangesAsync();
        state.AcceptChanges();
        return true;
    }
}
