/*
 * Data shapes exchanged with the cloud service: the app context of user, client and subscription,
 * sign-in and sign-up requests, and the verification code type. Subscriptions answer module
 * questions by exact, case-sensitive name and skip expired modules. Two ClaimsPrincipal extensions
 * read the preferred_username and sub claims.
 */
using System.Security.Claims;

namespace Norvilio.Cloud;

/// <summary>
/// 应用上下文：当前用户、客户端与订阅。
/// </summary>
public class AppContextInfo
{
    public AppUserInfo User { get; set; }

    public AppClientInfo Client { get; set; }

    public AppSubscriptionInfo? Subscription { get; set; }
}

public class AppUserInfo
{
    public Guid Id { get; set; }

    public string UserName { get; set; } = string.Empty;
}

/// <summary>
/// 客户端（设备）信息。
/// </summary>
public class AppClientInfo
{
    public Guid Id { get; set; }

    public required string Manufacturer { get; set; }

    public required string Title { get; set; }
}

/// <summary>
/// 订阅信息。
/// </summary>
public class AppSubscriptionInfo
{
    public required string Name { get; set; }

    public List<AppModuleInfo>? Modules { get; set; }

    public bool HasModulePermission(string module)
        => Modules?.Any(x => x.Name == module && !x.IsExpired()) ?? false;

    public long GetModuleBrowserQuota(string module)
        => Modules?.FirstOrDefault(x => x.Name == module && !x.IsExpired())?.BrowserQuota ?? 0;
}

/// <summary>
/// 订阅中的模块。
/// </summary>
public class AppModuleInfo
{
    public required string Name { get; set; }

    public long BrowserQuota { get; set; }

    public DateTimeOffset ExpirationTime { get; set; }

    /// <summary>
    /// A module expiring exactly now already counts as expired, and so does an unset
    /// ExpirationTime, whose default is the minimum value.
    /// </summary>
    public bool IsExpired() => ExpirationTime <= DateTimeOffset.UtcNow;
}

public class AuthPassSignInRequest
{
    public string UserName { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public string? ReturnUrl { get; set; }
}

public class AuthCodeSignInRequest
{
    public string UserName { get; set; } = string.Empty;

    public string ValidationCode { get; set; } = string.Empty;

    public string? ReturnUrl { get; set; }
}

public class AuthSignUpRequest
{
    public string UserName { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public string? ReturnUrl { get; set; }
}

/// <summary>
/// 验证码用途，名称即发送给服务器的值。
/// </summary>
public enum VerificationCodeType
{
    SignIn
}

public static class ClaimsPrincipalExtensions
{
    public static string? GetPreferredUserName(this ClaimsPrincipal principal)
        => principal.FindFirst("preferred_username")?.Value;

    public static bool TryGetSubjectAsGuid(this ClaimsPrincipal principal, out Guid id)
        => Guid.TryParse(principal.FindFirst("sub")?.Value, out id);
}
