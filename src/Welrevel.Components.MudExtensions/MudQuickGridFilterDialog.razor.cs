/*
 * Declares the parameters of a filter dialog over items of T, taking its dialog instance from the
 * enclosing MudBlazor dialog.
 */
using System;
using System.Collections.Generic;
using MudBlazor;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Welrevel.Components.MudExtensions;

public partial class MudQuickGridFilterDialog<T>
    where T : class
{
    [CascadingParameter] 
    public IMudDialogInstance? MudDialog { get; set; }

    [Parameter]
    public MudQuickPropertyFilters? Filters { get; set; }

    [Parameter] 
    [EditorRequired] 
    public IEnumerable<IMudQuickProperty<T>> Properties { get; set; } = Array.Empty<IMudQuickProperty<T>>();
}
