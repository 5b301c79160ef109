/*
 * Extension that opens GoogleCountrySiteSearchDialog for a GoogleSearchOptions and waits for it to
 * close. It returns the dialog's data or null.
 */
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.Google.Components.Dialogs;
using MudBlazor;
using MudBlazor.Extensions;
using System;
using System.Threading.Tasks;

namespace Norvilio.OmniMarket.Google.Components;

public static class IDialogServiceExtensions
{
    public static async Task<GoogleSearchOptions?> ShowGoogleCountrySiteSearchDialogAsync(
        this IDialogService service,
        string title,
        GoogleSearchOptions options)
    {
        // The options object itself is passed as the dialog's Options parameter, so the dialog's
        // edits land on it directly.
        var result = await service.ShowAsync<GoogleCountrySiteSearchDialog>(
           title,
           new DialogParameters<GoogleCountrySiteSearchDialog>
           {
               {x => x.Options, options}
           },
           new DialogOptions
           {
               MaxWidth = MaxWidth.Small,
           });
        var dialogResult = await result.Result;
        // A null result and a canceled dialog both yield null.
        if (dialogResult is null || dialogResult.Canceled)
            return null;
        return dialogResult.Data.As<GoogleSearchOptions>();
    }
}
