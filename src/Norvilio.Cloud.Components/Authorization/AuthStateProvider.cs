/*
 * Razor component that fills the shared AuthState on first render from the ASP.NET Core
 * AuthenticationStateProvider. It only writes state for an authenticated user. For an anonymous
 * user, AuthState keeps whatever values it already had.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace Norvilio.Cloud.Components.Authorization;

/// <summary>
/// 认证组件。
/// </summary>
[StreamRendering]
public class AuthStateProvider : ComponentBase
{
    private readonly AuthState _authState;

    private readonly AuthenticationStateProvider _stateProvider;

    /// <summary>
    /// 认证组件。
    /// </summary>
    public AuthStateProvider(AuthState state, AuthenticationStateProvider stateProvider)
    {
        _authState = state;
        _stateProvider = stateProvider;
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        var state = await _stateProvider.GetAuthenticationStateAsync();
        // A null User or Identity counts as not authenticated, so the state is left unchanged.
        if (state.User?.Identity?.IsAuthenticated ?? false)
        {
            _authState.IsAuthenticated = true;
            var name = state.User.GetPreferredUserName();
            // The Boolean result is not checked, so Id is whatever the call wrote to its out
            // parameter.
            state.User.TryGetSubjectAsGuid(out var id);
            _authState.User = new AppUserInfo { Id = id, UserName = name };

            _authState.AcceptChanges();
        }
    }
}
