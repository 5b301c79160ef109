/*
 * Drives sign-in, sign-up, state refresh and sign-out for the hybrid app. It combines CloudClient
 * calls, the shared AuthState, auth info persisted through ILocalStorage and the
 * HybridAuthenticationStateProvider that Blazor components read. A password or code sign-in first
 * requests a token. It then decodes the JWT claims, checks expiry, starts the client connection
 * and loads the app context and client info. Finally it persists the auth info, navigates the
 * WebView and publishes the new authentication state. When a token proves unusable, only the
 * stored access token is cleared, so the user name and password stay in storage.
 */
using Avalonia.Threading;
using Norvilio.Cloud.Client;
using Lantern;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.WebSockets;
using System.Security.Claims;

namespace Norvilio.Cloud.Components.Authorization;

public class HybridAuthStateService : AuthStateService
{
    private readonly HybridAuthenticationStateProvider _authenticationStateProvider;
    private readonly CloudClient _client;
    private readonly ILocalStorage _localStorage;
    private readonly AuthState _authState;
    private readonly ILanternApp _app;
    private readonly ILogger<HybridAuthStateService> _logger;

    public HybridAuthStateService(
        AuthenticationStateProvider authenticationStateProvider,
        CloudClient client,
        AuthState authState,
        ILanternApp app,
        ILocalStorage localStorage,
        SourceGeneration.ActionDispatcher.IActionDispatcher dispatcher,
        ILogger<HybridAuthStateService> logger)
        : base(authState, dispatcher, logger)
    {
        // The cast throws unless the container supplies a HybridAuthenticationStateProvider, which
        // the registration extension does.
        _authenticationStateProvider = (HybridAuthenticationStateProvider)authenticationStateProvider;
        _app = app;
        _client = client;
        _localStorage = localStorage;
        _authState = authState;
        _logger = logger;
    }

    public override async Task SetPasswordAsync(string password)
    {
        // The server call runs first, so if it throws, neither AuthState nor storage receives the
        // new password; Auth must already be set, as the null-forgiving access assumes.
        await _client.SetPassword(password);
        _authState.Auth!.Password = password;
        _authState.AcceptChanges();
        await _localStorage.SetAuthInfo(_authState.Auth);
        await RefreshStateAsync();
    }

    public override async Task RefreshStateAsync()
    {
        var appContext = await _client.GetAppContext();
        // Role claims are dropped from the current principal so that GetClaimRoles can add roles
        // from the fresh app context without duplicating the old ones.
        var oldClaims = (await _authenticationStateProvider.GetAuthenticationStateAsync()).User.Claims.ToList();
        oldClaims.RemoveAll(x => x.Type == "role");
        var claims = GetClaimRoles(oldClaims, appContext);
        _authState.User = appContext.User;
        _authState.Subscription = appContext.Subscription;
        _authState.AcceptChanges();

        // Authentication type "Bearer" makes the identity authenticated, and "role" as the role
        // claim type lets IsInRole match the claims GetClaimRoles produced.
        _authenticationStateProvider.SetAuthenticationState(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "Bearer", null, "role")))));
    }

    public override Task SendCodeAsync(string username, VerificationCodeType codeType)
    {
        return _client.SendVerificationCodeAsync(username, codeType.ToString());
    }

    public override Task SignInAsync(AuthPassSignInRequest request, EditContext context)
    {
        return SignInAsync(request.UserName, request.Password, "password", request.ReturnUrl);
    }

    public override Task SignInAsync(AuthCodeSignInRequest request, EditContext context)
    {
        // A code sign-in uses the "vcode" grant; the grant type also decides which password is
        // kept in the stored auth info.
        return SignInAsync(request.UserName, request.ValidationCode, "vcode", request.ReturnUrl);
    }

    public override async Task SignUpAsync(AuthSignUpRequest request, EditContext context)
    {
        await _client.SignUpAsync(request);
        // Sign-up does not sign in by itself; once the server accepts it, the same credentials go
        // through the password grant.
        await SignInAsync(request.UserName, request.Password, "password", request.ReturnUrl);
    }

    public override async Task SignOutAsync()
    {
        // Each teardown step has its own catch, so a failed disconnect still lets the token be
        // revoked and the local state be cleared.
        try
        {
            await _client.StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "在断开Connect连接时发生异常");
        }
        try
        {
            await _client.RevokeTokenAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Token销毁发生异常");
        }
        // An identity with no authentication type reports IsAuthenticated as false, so this
        // publishes an anonymous user.
        _authenticationStateProvider.SetAuthenticationState(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()))));
        await OnSignOutAsync();
    }

    public Task SignInAsync(AppAuthInfo authInfo)
    {
        // Returns at once with a still-running task in the provider, so callers awaiting
        // GetAuthenticationStateAsync get the result when device validation and connection finish.
        // Any exception becomes a principal without identity instead of a faulted task.
        _authenticationStateProvider.SetAuthenticationState(Task.Run(async () =>
        {
            try
            {
                _client.AccessToken = authInfo.AccessToken;
                await _client.ValidateDeviceAsync();
                return await GetAuthenticationStateAsync(authInfo);
            }
            catch
            {
                return new AuthenticationState(new());
            }
        }));
        return Task.CompletedTask;
    }

    private async Task SignInAsync(string username, string code, string grantType, string? returnUrl)
    {
        var state = await _authenticationStateProvider.GetAuthenticationStateAsync();
        // If already signed in, no token is requested and only the navigation happens.
        if (state.User?.Identity?.IsAuthenticated ?? false)
        {
            Navigate(returnUrl);
            return;
        }

        var accessToken = await GetAccessTokenAsync(username, code, grantType);
        _logger.LogInformation("Token请求成功");

        var authInfo = new AppAuthInfo()
        {
            UserName = username,
            Password = grantType is "password" ? code : _authState.Auth?.Password,
            AccessToken = accessToken
        };
        // Connection or app-context failures throw here, before anything is stored or published,
        // and reach the caller.
        state = await GetAuthenticationStateAsync(authInfo);
        await _localStorage.SetAuthInfo(authInfo);
        if (state.User.Identity?.IsAuthenticated ?? false)
        {
            // Navigation happens before the provider is updated with the new state.
            Navigate(returnUrl);
        }
        _authenticationStateProvider.SetAuthenticationState(Task.FromResult(state));
    }

    private void Navigate(string? returnUrl)
    {
        var invoker = () =>
        {
            if (returnUrl is null || !Uri.IsWellFormedUriString(returnUrl, UriKind.Absolute))
            {
                var uri = new Uri(_app.MainWindow.WebView.Source, UriKind.Absolute);
                returnUrl = uri.Scheme + "://" + uri.Host;
            }
            _app.MainWindow.WebView.Navigate(returnUrl);
        };
        // WebView calls run inline when already on the UI thread; otherwise this blocks until the
        // dispatcher has run them there.
        if (Dispatcher.UIThread.CheckAccess())
        {
            invoker();
        }
        else
        {
            Dispatcher.UIThread.Invoke(invoker);
        }
    }

    private async Task<string> GetAccessTokenAsync(string username, string code, string grantType)
    {
        try
        {
            return await _client.RequestTokenAsync(username, code, grantType);
        }
        catch (HttpRequestException ex)
        {
            // Only a connection failure is wrapped with a user-facing message, keeping the
            // original as inner exception and without logging; other HTTP errors are logged and
            // rethrown unchanged.
            if (ex.HttpRequestError == HttpRequestError.ConnectionError)
            {
                throw new HttpRequestException("无法连接服务器", ex);
            }
            _logger.LogError(ex, "Token请求发生异常");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "请求Token时发生异常");
            throw;
        }
    }

    private async Task<AuthenticationState> GetAuthenticationStateAsync(AppAuthInfo? authInfo = null)
    {
        Exception? exception = null;
        // Without explicit auth info, the stored AuthState.Auth is used and its token is given to
        // the client; a missing or empty token yields an unauthenticated state without contacting
        // the server.
        if (authInfo is null)
        {
            authInfo = _authState.Auth;
            if (string.IsNullOrEmpty(authInfo?.AccessToken))
            {
                return new AuthenticationState(new(new ClaimsIdentity()));
            }
            _client.AccessToken = authInfo.AccessToken;
        }

        List<Claim> claims;
        try
        {
            // This only decodes the JWT, with no signature check; a token that cannot be parsed
            // clears the stored token.
            var token = new JwtSecurityTokenHandler().ReadJwtToken(authInfo.AccessToken);
            claims = [.. token.Claims];
        }
        catch
        {
            await OnSignInFailedAsync();
            return new AuthenticationState(new(new ClaimsIdentity()));
        }
        // exp is in Unix seconds; with exp 100 and a current time of 100 the token counts as
        // expired because of <=. A missing or non-numeric exp skips the check.
        if (long.TryParse(claims.FirstOrDefault(x => x.Type == "exp")?.Value, out var exp))
        {
            if (exp <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                await OnSignInFailedAsync();
                return new AuthenticationState(new(new ClaimsIdentity()));
            }
        }

        // 0 means no error, 1 an HTTP failure, 2 a WebSocket failure; other exception types from
        // StartAsync propagate unchanged.
        int errorType = 0;
        try
        {
            // After this await, code may continue on a thread-pool thread; Navigate checks the
            // dispatcher before touching the WebView.
            await _client.StartAsync().ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            exception = ex;
            errorType = 1;
        }
        catch (WebSocketException ex)
        {
            exception = ex;
            errorType = 2;
        }
        switch (errorType)
        {
            case 1:
                var httpEx = (HttpRequestException)exception!;
                // Only a 401 clears the stored token; other connection errors leave it in storage
                // and are reported with a generic message.
                if (httpEx.StatusCode == HttpStatusCode.Unauthorized)
                {
                    await OnSignInFailedAsync();
                    throw new Exception("连接服务器失败 (认证未通过)");
                }
                _logger.LogError(httpEx, "申请连接服务器时发生异常");
                throw new Exception("申请连接服务器失败");
            case 2:
                var socketEx = (WebSocketException)exception!;
                // A rejected WebSocket upgrade surfaces as NotAWebSocket, and the message is
                // searched for '401' to tell an authentication rejection from other handshake
                // failures.
                if (socketEx.WebSocketErrorCode == WebSocketError.NotAWebSocket && socketEx.Message.Contains("'401'"))
                {
                    await OnSignInFailedAsync();
                    throw new Exception("连接服务器失败 (认证未通过)");
                }
                _logger.LogError(socketEx, "连接服务器时发生异常");
                throw new Exception("连接服务器失败");
            default:
                break;
        }
        _logger.LogInformation("Connect连接成功");

        AuthenticationState value;
        try
        {
            var appContext = await _client.GetAppContext();
            // Client info is looked up by the id already held in AuthState and attached to the app
            // context before the state is built.
            var clientInfo = await _client.GetClientInfoAsync(_authState.Client.Id);
            appContext.Client = clientInfo;
            _logger.LogInformation("AppContext获取成功: {UserName}", appContext.User.UserName);

            value = CreateAuthenticationState("Bearer", claims, appContext, authInfo);
        }
        catch (Exception ex)
        {
            // Any failure in this block, including in CreateAuthenticationState, is logged and
            // replaced by a generic exception.
            _logger.LogError(ex, "AppContext获取失败");
            throw new Exception("无法获取用户信息");
        }
        return value;
    }

    protected override async Task OnSignOutAsync()
    {
        // Only the access token is cleared and saved, leaving user name and password stored;
        // nothing is written when no token was present.
        if (_authState.Auth?.AccessToken is not null)
        {
            _authState.Auth.AccessToken = null;
            await _localStorage.SetAuthInfo(_authState.Auth);
        }
        await base.OnSignOutAsync();
    }

    protected async Task OnSignInFailedAsync()
    {
        // Same token-only clearing as OnSignOutAsync, but without the base sign-out handling.
        if (_authState.Auth?.AccessToken is not null)
        {
            _authState.Auth.AccessToken = null;
            await _localStorage.SetAuthInfo(_authState.Auth);
        }
        _logger.LogInformation("登录失败");
    }
}
