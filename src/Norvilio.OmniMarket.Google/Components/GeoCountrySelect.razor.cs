/*
 * A multi-select country picker. Search filters GeoName.CountryNames for the autocomplete.
 * OnValueChanged appends the picked country to Value unless an entry with the same Id is already
 * present, and Closed removes entries by the chip's Id. Both methods mutate the Value list in
 * place and then raise ValueChanged with that same list. Error flags a required picker that has no
 * countries.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Linq;
using System.Collections.Generic;

namespace Norvilio.OmniMarket.Google.Components;

public partial class GeoCountrySelect
{
    [Parameter]
    public bool Disabled { get; set; }
    [Parameter]
    public string? Label { get; set; }
    [Parameter]
    public Variant Variant { get; set; }
    [Parameter]
    public bool Required { get; set; }
    [Parameter]
    public Margin Margin { get; set; }
    [Parameter]
    public bool Dense { get; set; }
    [Parameter]
    public List<GeoCountryName> Value { get; set; } = [];
    [Parameter]
    public EventCallback<List<GeoCountryName>> ValueChanged { get; set; }
    [Parameter]
    public string? HelperText { get; set; }
    [Parameter]
    public string? Placeholder { get; set; }

    List<GeoCountryName> Items = [];

    GeoCountryName? SelectValue;

    bool Error => Required
        && (Value == null || Value.Count == 0);

    public void Closed(MudChip<int> chip)
    {
        // ValueChanged is raised only when at least one entry matched the chip's Id.
        if (Value.Remove(x => x.Id == chip.Value) > 0)
        {
            ValueChanged.InvokeAsync(Value);
        }
    }

    void OnValueChanged(GeoCountryName value)
    {
        // Null picks and duplicates by Id are ignored without raising a change.
        if (value != null && !Value.Any(x => x.Id == value.Id))
        {
            Value.Add(value);
            ValueChanged.InvokeAsync(Value);
        }
    }

    string? ToString(GeoCountryName value)
    {
        if (value == null)
        {
            return null;
        }
        // Any leading plus is stripped from Phone and one is re-added, so "+44" and "44" both
        // display as "(+44) …".
        return $"(+{value.Phone.TrimStart('+')}) {value.ChinessName} ({value.Name})";
    }
    /// <summary>
    /// An empty query returns every country. Otherwise ChinessName and Phone match
    /// case-sensitively, while Name, ISO and ISO3 ignore case.
    /// </summary>
    Task<IEnumerable<GeoCountryName>> Search(string value, CancellationToken token)
    {
        if (string.IsNullOrEmpty(value))
        {
            return Task.FromResult(GeoName.CountryNames.AsEnumerable());
        }
        return Task.FromResult(GeoName.CountryNames.AsEnumerable()
           .Where(x => x.ChinessName.Contains(value)
           || x.Phone.Contains(value)
           || x.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
           || x.ISO.Contains(value, StringComparison.OrdinalIgnoreCase)
           || x.ISO3.Contains(value, StringComparison.OrdinalIgnoreCase)));
    }
}
