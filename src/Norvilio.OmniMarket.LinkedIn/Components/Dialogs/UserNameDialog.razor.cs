/*
 * Dialog code-behind that parses typed text into a set of validated profile URLs and closes the
 * dialog with that set, staying open if none survive.
 */
using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

public partial class UserNameDialog
{
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    private string? Urls;

    private bool IsDisable => string.IsNullOrWhiteSpace(Urls);

    private void Submit()
    {
        if (Urls == null) return;
        // Splits on newlines and on ASCII or full-width commas, drops entries the validator maps
        // to null, and removes duplicates.
        var hashSet = Urls.Split(['\r', '\n', ',', '，'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => LinkedInValidator.ValidateProfileUrl(x))
            .Where(x => x != null)
            .Distinct()
            .ToHashSet()!;
        if (hashSet.Count == 0) return;
        MudDialog.Close(hashSet);
    }
}
