/*
 * Exposes shared static tables of country and city names.
 */
namespace Norvilio.OmniMarket.Google;

public partial class GeoName
{
    /// <summary>
    /// Readonly fixes only the array reference; callers can still overwrite elements.
    /// </summary>
    public static readonly GeoCountryName[] CountryNames;
    public static readonly GeoCityName[] CityNames;
}
