/*
 * A session entity whose partial properties get change tracking from the ChangeTracking generator.
 * UnreadCount is kept out of the database. The display helpers pick names from alias, nickname and
 * user name, falling back to the app title.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.Aggregation.Services;

/// <summary>
/// 社媒聚合的一个会话：关联平台模块的矩阵号（BrowserId 为该账号的 Id），或独立会话（自己的浏览器环境）。
/// </summary>
[ChangeTracking]
public partial class AggregationAccount
{
    public partial string Id { get; set; }

    /// <summary>
    /// 应用：tiktok、facebook、instagram、whatsapp、telegram、x。
    /// </summary>
    public partial string App { get; set; }

    /// <summary>
    /// 关联的平台模块账号的 Id；独立会话为会话自己的 Id。
    /// </summary>
    public partial string? BrowserId { get; set; }

    /// <summary>
    /// 独立会话：不关联平台模块的账号，使用自己的浏览器环境与代理。
    /// </summary>
    public partial bool Independent { get; set; }

    public partial int ProxyId { get; set; }

    public partial string? UserName { get; set; }

    public partial string? Alias { get; set; }

    public partial string? NickName { get; set; }

    public partial string? AvatarUrl { get; set; }

    /// <summary>
    /// 始终保持在线：浏览器随应用启动。
    /// </summary>
    public partial bool AlwaysOn { get; set; }

    [NotMapped]
    public partial int UnreadCount { get; set; }

    /// <summary>
    /// 添加时间（Unix 秒）。
    /// </summary>
    public partial long WhenCreated { get; set; }

    public string? GetAvatarUrl() => AvatarUrl;

    /// <summary>
    /// 会话使用的代理；关联账号的代理属于平台模块，本项目没有平台模块，即会话自己的代理。
    /// </summary>
    public int GetProxyId() => ProxyId;

    /// <summary>
    /// Takes the first non-blank of Alias, NickName and UserName; with none, an "x" session whose
    /// id begins "3f9a2c7d" shows "Twitter 3f9a2c7d", and ids shorter than 8 characters are shown
    /// whole.
    /// </summary>
    public string ToDisplayName()
        => !string.IsNullOrWhiteSpace(Alias) ? Alias
        : !string.IsNullOrWhiteSpace(NickName) ? NickName
        : !string.IsNullOrWhiteSpace(UserName) ? UserName
        : $"{AggregationBrowserFactory.GetAppTitle(App)} {Id[..Math.Min(8, Id.Length)]}";

    public string ToDisplayFullName()
        => string.Join(Environment.NewLine, new[] { Alias, NickName, UserName, AggregationBrowserFactory.GetAppTitle(App) + (Independent ? " 独立会话" : null) }
            .Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());
}
