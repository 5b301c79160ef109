/*
 * Declares the parameters of a dialog that shows caller-supplied markup: Markup must be set, and
 * MaxHeight defaults to 400.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Welrevel.Components.MudExtensions;

public partial class MudMarkupDialog
{
    [EditorRequired]
    [Parameter]
    public required MarkupString Markup { get; set; }

    [Parameter]
    public int MaxHeight { get; set; } = 400;
}
