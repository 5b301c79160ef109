/*
 * Base for sign-in services. Subclasses implement the password, code, sign-up, sign-out and
 * refresh flows, then call a protected helper to publish the result. Each
 * CreateAuthenticationState overload copies user data into the shared AuthState, commits it with
 * AcceptChanges, dispatches AuthSignInEvent, and returns a ClaimsPrincipal whose role claim type
 * is "role". OnSignOutAsync is the counterpart: it clears the authenticated flag and dispatches
 * AuthSignOutEvent.
 */
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Norvilio.Cloud.Components.Actions;
using Microsoft.Extensions.Logging;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.Cloud.Components.Authorization;

/// <summary>
/// 认证状态服务
/// </summary>
public abstract class AuthStateService
{
    private readonly AuthState _authState;

    private readonly IActionDispatcher _dispatcher;

    private readonly ILogger _logger;

    protected AuthStateService(AuthState authState, IActionDispatcher dispatcher, ILogger logger)
    {
        _authState = authState;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    /// <summary>
    /// 设置用户密码。
    /// </summary>
    public abstract Task SetPasswordAsync(string password);

    /// <summary>
    /// 用户登录。
    /// </summary>
    /// <param name="context">登录使用的数据上下文</param>
    public abstract Task SignInAsync(AuthPassSignInRequest request, EditContext? context = null);

    /// <summary>
    /// 用户登录。
    /// </summary>
    /// <param name="context">登录使用的数据上下文</param>
    public abstract Task SignInAsync(AuthCodeSignInRequest request, EditContext? context = null);

    /// <summary>
    /// 用户注册。
    /// </summary>
    /// <param name="context">登录使用的数据上下文</param>
    public abstract Task SignUpAsync(AuthSignUpRequest request, EditContext? context = null);

    /// <summary>
    /// 注销。
    /// </summary>
    public abstract Task SignOutAsync();

    /// <summary>
    /// 发送验证码。
    /// </summary>
    public abstract Task SendCodeAsync(string username, VerificationCodeType codeType);

    /// <summary>
    /// 刷新权限状态。
    /// </summary>
    public abstract Task RefreshStateAsync();

    /// <summary>
    /// Full sign-in path. Client and subscription also come from appContext, and role claims are
    /// derived from the subscription before the identity is built.
    /// </summary>
    protected AuthenticationState CreateAuthenticationState(string authenticationType, List<Claim>? claims,
        AppContextInfo appContext,
        AppAuthInfo authInfo)
    {
        _authState.User = appContext.User;
        _authState.Client = appContext.Client;
        _authState.Subscription = appContext.Subscription;
        _authState.Auth = authInfo;
        _authState.IsAuthenticated = true;

        // State is committed and the sign-in event sent before the principal is created and
        // returned.
        _authState.AcceptChanges();
        _dispatcher.Notify(AuthSignInEvent.Default);
        _logger.LogInformation("登录完成");
        // The caller's list is extended in place. A null list is replaced by a new one.
        claims = GetClaimRoles(claims, appContext);
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationType, null,"role")));
    }


    /// <summary>
    /// Lighter overload. Only User and Auth change, so Client and Subscription keep their earlier
    /// values, and no module role claims are added.
    /// </summary>
    protected AuthenticationState CreateAuthenticationState(string authenticationType, List<Claim>? claims,
        AppUserInfo userInfo, AppAuthInfo authInfo)
    {
        _authState.User = userInfo;
        _authState.Auth = authInfo;
        _authState.IsAuthenticated = true;

        _authState.AcceptChanges();
        _dispatcher.Notify(AuthSignInEvent.Default);
        _logger.LogInformation("登录完成");
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationType, null, "role")));
    }
    
    /// <summary>
    /// Adds one "role" claim per subscription module that has not expired. A missing subscription
    /// or module list adds none. Example: modules A (active) and B (expired) yield one claim with
    /// value A.
    /// </summary>
    protected static List<Claim> GetClaimRoles(List<Claim>? claims, AppContextInfo appContext)
    {
        claims ??= [];

        if (appContext.Subscription?.Modules != null)
        {
            foreach (var moduleInfo in appContext.Subscription.Modules)
            {
                if (moduleInfo.IsExpired()) continue;

                claims.Add(new Claim("role", moduleInfo.Name));
            }
        }

        return claims;
    }

    /// <summary>
    /// Only the flag is reset; User, Auth, Client and Subscription keep their last values.
    /// Overrides that skip the base call also skip the commit and AuthSignOutEvent.
    /// </summary>
    protected virtual Task OnSignOutAsync()
    {
        _authState.IsAuthenticated = false;

        _authState.AcceptChanges();
        _dispatcher.Notify(AuthSignOutEvent.Default);
        _logger.LogInformation("注销成功");
        return Task.CompletedTask;
    }
}


/// <summary>
/// <see cref="AuthStateService"/> 选项类型。
/// </summary>
public class AuthStateServiceOptions
{
    /// <summary>
    /// 应用程序Id。
    /// </summary>
    public int? AppId { get; set; }
}
