/*
 * Backs a dialog that edits an IGoogleSearchOptions in place. OnInitialized copies the options'
 * country ids, keywords and proxy id into local fields. Submit normalizes the keywords, writes the
 * keywords and country ids back onto that same Options object, and closes the dialog with it.
 */
using Norvilio.OmniMarket.Google.Automation;
using Lantern.AsService;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SourceGeneration.Blazor;
using SourceGeneration.Blazor.State;
using System.Linq;

namespace Norvilio.OmniMarket.Google.Components.Dialogs;

public partial class GoogleCountrySiteSearchDialog : StateComponentBase
{
    [CascadingParameter]
    public IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter]
    public required IGoogleSearchOptions Options { get; set; }

    List<GeoCountryName> CountryNames = [];
    string? Keywords;
    int ProxyId;

    bool IsDisabled => string.IsNullOrWhiteSpace(Keywords);

    protected override void OnInitialized()
    {
        if (Options.SearchCountryIds != null)
        {
            // Ids with no matching country become null through FirstOrDefault and are filtered
            // out, so the selection can be shorter than SearchCountryIds.
            CountryNames = Options.SearchCountryIds.Select(x => GeoName.CountryNames.FirstOrDefault(y => y.Id == x))
                .Where(x => x != null)
                .ToList();
        }
        if (Options.SearchKeywords != null)
        {
            // Joined with ", " so that Submit's comma split turns the text back into a list.
            Keywords = string.Join(", ", Options.SearchKeywords);
        }
        if (Options.ProxyId != 0)
        {
            ProxyId = Options.ProxyId;
        }
    }
    void Submit()
    {
        
        // An empty or blank entry leaves the dialog open and the options untouched.
        if (string.IsNullOrWhiteSpace(Keywords))
        {
            return;
        }
        // Splits on ASCII commas, full-width commas and line breaks, then lowercases and
        // de-duplicates, e.g. "Shoes, shoes，Bags" becomes ["shoes", "bags"].
        var keywords = Keywords.Split([',', '，', '\n', '\r'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x?.Trim()?.ToLower())
            .Distinct()
            .ToList();
        var countryIds = CountryNames.Select(x => x.Id).Distinct().ToList();
        Options.SearchKeywords = keywords;
        Options.SearchCountryIds = countryIds;
        // The result is the same Options instance that was passed in, now holding the new values.
        MudDialog.Close(Options);
    }
}
