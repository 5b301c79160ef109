/*
 * Redirects the user once the cascaded authentication state is known. A signed-in user goes to
 * AccessDeniedUrl with the current base-relative path attached. Everyone else goes to LoginUrl
 * with the full current URI as returnUrl.
 */
namespace Welrevel.Components;

using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Threading.Tasks;

public class RedirectToLogin : ComponentBase
{
    [Parameter, EditorRequired] public required string LoginUrl { get; set; }
    [Parameter] public required string AccessDeniedUrl { get; set; }
    [Parameter] public bool Force { get; set; }

    [Parameter] public RouteData RouteData { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }

    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Needs an ancestor that cascades a Task<AuthenticationState>; the redirect waits until
        // that task completes.
        var authState = await AuthenticationStateTask;

        if (authState.User.Identity?.IsAuthenticated == true)
        {
            // With no AccessDeniedUrl, a signed-in user gets the same login redirect as an
            // anonymous one.
            if (AccessDeniedUrl != null)
            {
                // redirect to /AccessDenied?path=/path/to/resource, where /path/to/resource is the path that triggered the access denied
                var path = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
                // For a current URI of base plus "admin/users", path is "admin/users", which is
                // escaped to "admin%2Fusers".
                NavigationManager.NavigateTo(AccessDeniedUrl + "?path=" + Uri.EscapeDataString(path), Force);
            }
            else
            {
                NavigationManager.NavigateTo(LoginUrl + "?returnUrl=" + Uri.EscapeDataString(NavigationManager.Uri), Force);
            }
        }
        else
        {
            // redirect to the login page with returnUrl={current url}
            NavigationManager.NavigateTo(LoginUrl + "?returnUrl=" + Uri.EscapeDataString(NavigationManager.Uri),
                Force);
        }
    }
}
