/*
 * Checks the region names GeoRegion builds for the id held in China. By default only the country
 * name comes back; with deep names, each entry is the country followed by a place, capital first.
 */
using Norvilio.OmniMarket.Google;

namespace Norvilio.Tests.Google;

public class GeoRegionTests
{
    private const int China = 1814991;

    [Fact]
    public void CountryRegionIsItsName() => Assert.Equal(["China"], new GeoRegion(China).GetRegionNames());

    [Fact]
    public void DeepRegionsAreTheCountrysCapitalThenItsAdminSeats()
    {
        var names = new GeoRegion(China).GetRegionNames(true);

        Assert.Equal("China Beijing", names[0]);
        Assert.Contains("China Shanghai", names);
        Assert.Contains("China Guangzhou", names);
        Assert.All(names, x => Assert.StartsWith("China ", x));
    }
}
