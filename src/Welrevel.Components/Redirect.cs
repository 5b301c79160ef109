/*
 * Renders nothing itself. On initialization it navigates to Url, passing Force through to
 * NavigationManager.NavigateTo.
 */
namespace Welrevel.Components;

using Microsoft.AspNetCore.Components;

public class Redirect : ComponentBase
{
    [Parameter, EditorRequired] public required string Url { get; set; }
    [Parameter] public bool Force { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    protected override void OnInitialized()
    {
        NavigationManager.NavigateTo(Url, Force);
    }
}
