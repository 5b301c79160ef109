/*
 * Wraps a country Id and looks it up in GeoName.CountryNames to give its phone code or region
 * names. Id 0 or an unknown Id yields null or an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norvilio.OmniMarket.Google;

public class GeoRegion(int id)
{
    public int Id { get; } = id;
    public string? GetPhone()
    {
        if (Id == 0)
            return null;
        return GeoName.CountryNames.FirstOrDefault(x => x.Id == Id)?.Phone;
    }
    /// <summary>
    /// Without allCities, only the country name is returned. With it, the list holds one "Country
    /// City" string per matching city and no bare country name. Sorting by FeatureCode descending
    /// puts PPLC first, then PPLA2, then PPLA.
    /// </summary>
    public List<string> GetRegionNames(bool allCities = false)
    {
        if (Id == 0)
            return [];
        var country = GeoName.CountryNames.FirstOrDefault(x => x.Id == Id);
        if (country == null)
            return [];
        if (allCities)
        {
            var res = new List<string>();
            foreach (var city in GeoName.CityNames
                .Where(x => x.ContryCode == country.ISO)
                .Where(x => x.FeatureCode == "PPLA"
                || x.FeatureCode == "PPLA2"
                || x.FeatureCode == "PPLC")
                .OrderByDescending(x => x.FeatureCode))
            {
                res.Add(country.Name + " " + city.Name);
            }
            return res;
        }
        else
        {
            return [country.Name];
        }
    }
}
