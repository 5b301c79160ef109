/*
 * Holds the current authentication state as a task that components read, starting as an anonymous
 * principal. SetAuthenticationState swaps in a new task, possibly still running, and notifies
 * subscribers.
 */
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;

namespace Norvilio.Cloud.Components.Authorization;

public class HybridAuthenticationStateProvider : AuthenticationStateProvider
{
    private Task<AuthenticationState> _authenticationStateTask
        = Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity())));
    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        return _authenticationStateTask;
    }

    public void SetAuthenticationState(Task<AuthenticationState> authenticationStateTask)
    {
        _authenticationStateTask = authenticationStateTask ?? throw new ArgumentNullException(nameof(authenticationStateTask));
        NotifyAuthenticationStateChanged(_authenticationStateTask);
    }
}
