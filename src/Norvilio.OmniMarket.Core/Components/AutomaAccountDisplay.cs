/*
 * Extension helpers turning account status, proxy Ids and group Ids into display text and
 * MudBlazor colors.
 */
using MudBlazor;
using Norvilio.Automation;

namespace Norvilio.OmniMarket.Components;

/// <summary>
/// 账号状态的显示文字与颜色（Online 与 Normal 是同一个值，不能按枚举名取描述）。
/// </summary>
public static class AutomaAccountDisplay
{
    /// <summary>
    /// Matches by value. Any status other than the three listed, including undefined values, gets
    /// the not-logged-in text and Default color.
    /// </summary>
    public static string ToText(this AutomaAccountStatus status) => status switch
    {
        AutomaAccountStatus.Normal => "已登录",
        AutomaAccountStatus.Offline => "离线",
        AutomaAccountStatus.Suspended => "已停用",
        _ => "未登录",
    };

    public static Color ToColor(this AutomaAccountStatus status) => status switch
    {
        AutomaAccountStatus.Normal => Color.Success,
        AutomaAccountStatus.Offline => Color.Warning,
        AutomaAccountStatus.Suspended => Color.Error,
        _ => Color.Default,
    };

    /// <summary>
    /// 直连（代理 Id 0）。
    /// </summary>
    public static readonly AutomaProxyInfo DirectProxy = new() { Id = 0, Name = "直连" };

    /// <summary>
    /// Id 0 always maps to the direct entry. An unknown Id gets a generated name ending in its
    /// number, so 7 gives 代理7.
    /// </summary>
    public static string ProxyName(this IEnumerable<AutomaProxyInfo> proxies, int id)
        => id == 0 ? DirectProxy.Name : proxies.FirstOrDefault(x => x.Id == id)?.Name ?? $"代理{id}";

    /// <summary>
    /// An Id with no matching group shows the ungrouped text.
    /// </summary>
    public static string GroupName(this IEnumerable<AutomaAccountGroup> groups, int id)
        => groups.FirstOrDefault(x => x.Id == id)?.Name ?? "未分组";
}
