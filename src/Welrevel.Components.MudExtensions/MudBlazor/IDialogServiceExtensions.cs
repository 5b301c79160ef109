/*
 * Extension methods that open a MudMarkupDialog showing markup under a title, with a maximum
 * height that follows the chosen width unless given, e.g. Small gives 400, Medium 500 and any
 * other width 600.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Welrevel.Components.MudExtensions;

namespace MudBlazor;

/// <summary>
/// Provides a set of extension methods for the <see cref="IDialogService"/> interface.
/// </summary>
public static class IDialogServiceExtensions
{
    /// <summary>
    /// 展示字符串内容对用
    /// </summary>  
    public static void ShowMarkupStringDialog(this IDialogService service, string title,
        string markup,
        MaxWidth maxWidth = MaxWidth.Small,
        int? maxHeight = null)
    {
        // ShowAsync is not awaited, so the method returns as soon as the dialog is requested and
        // the caller never sees its result; a null markup string is shown as empty.
        service.ShowAsync<MudMarkupDialog>(title, new DialogParameters<MudMarkupDialog>
                {
                    { d => d.Markup, new MarkupString(markup ?? string.Empty) },
                    { d => d.MaxHeight, maxHeight ?? (maxWidth == MaxWidth.Small ? 400 : maxWidth == MaxWidth.Medium ? 500 : 600) },
                }, new DialogOptions
                {
                    MaxWidth = maxWidth
                }
        );
    }
    
    /// <summary>
    /// Takes markup already wrapped as a MarkupString and has no height override, so the height
    /// always comes from the width.
    /// </summary>
    public static void ShowMarkupStringDialog(this IDialogService service, string title,
        MarkupString markup,
        MaxWidth maxWidth = MaxWidth.Small)
    {
        service.ShowAsync<MudMarkupDialog>(title, new DialogParameters<MudMarkupDialog>
                {
                    { d => d.Markup, markup },
                    { d => d.MaxHeight, maxWidth == MaxWidth.Small ? 400 : maxWidth == MaxWidth.Medium ? 500 : 600 }
                }, new DialogOptions
                {
                    MaxWidth = maxWidth
                }
        );
    }
}
