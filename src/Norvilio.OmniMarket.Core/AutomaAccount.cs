/*
 * Change-tracked account entity for a module. Its properties are stored, except BrowserStatus,
 * which is runtime only. Avatar and screenshot file URLs are built from the static DataFolder, a
 * per-module folder key and the Id. Display names fall back through Alias, NickName, UserName and
 * then Id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Norvilio.Automation;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket;

/// <summary>
/// 模块的矩阵账号，每个账号有自己的浏览器环境。
/// </summary>
[ChangeTracking]
public partial class AutomaAccount
{
    /// <summary>
    /// 本地数据目录，头像与截图保存在其下，由 AddNorvilio 设置。
    /// </summary>
    public static string DataFolder { get; set; } = Path.GetTempPath();

    public partial string Id { get; set; }

    public partial string? UserName { get; set; }

    public partial string? Password { get; set; }

    public partial string? Alias { get; set; }

    public partial string? Language { get; set; }

    public partial int GroupId { get; set; }

    public partial int ProxyId { get; set; }

    public partial AutomaAccountStatus Status { get; set; }

    public partial string? NickName { get; set; }

    public partial string? AvatarUrl { get; set; }

    /// <summary>
    /// Not mapped, so the running or stopped window state is never saved and is set at runtime when
    /// a window opens or closes.
    /// </summary>
    [NotMapped]
    public partial AutomaBrowserStatus BrowserStatus { get; set; }

    public partial bool Top { get; set; }

    public partial long WhenTopped { get; set; }

    public partial long WhenCreated { get; set; }

    public partial long WhenUpdated { get; set; }

    /// <summary>
    /// Derived account types can override these to use their own folder key; the default key is
    /// automa.
    /// </summary>
    public virtual string GetScreenshotUrl() => GetScreenshotUrl("automa");

    public virtual string GetAvatarUrl() => GetAvatarUrl("automa");

    /// <summary>
    /// 截图文件的地址（file://）。
    /// </summary>
    protected string GetScreenshotUrl(string key) => new Uri(Path.Combine(DataFolder, key, "screenshots", Id + ".png")).AbsoluteUri;

    /// <summary>
    /// 保存的头像文件的地址（file://），文件可能还不存在。
    /// </summary>
    protected string GetAvatarUrl(string key) => new Uri(Path.Combine(DataFolder, key, "avatars", Id + ".png")).AbsoluteUri;

    /// <summary>
    /// Takes the first non-blank of Alias, NickName and UserName. Otherwise it takes the Id, cut to
    /// its first 8 characters when longer: a 12-character Id shows only its first 8.
    /// </summary>
    public string ToDisplayName()
        => !string.IsNullOrWhiteSpace(Alias) ? Alias
        : !string.IsNullOrWhiteSpace(NickName) ? NickName
        : !string.IsNullOrWhiteSpace(UserName) ? UserName
        : Id.Length > 8 ? Id[..8] : Id;

    /// <summary>
    /// Joins the non-blank names, one per line, dropping exact duplicates. If the alias equals the
    /// user name, it shows once, followed by the Id.
    /// </summary>
    public string ToDisplayFullName()
        => string.Join(Environment.NewLine, new[] { Alias, NickName, UserName, Id }.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());
}
