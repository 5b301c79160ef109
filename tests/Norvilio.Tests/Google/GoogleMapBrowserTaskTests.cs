/*
 * Runs a GoogleMapBrowserTask subclass through the LinkedIn fixture, searching around Berlin for a
 * keyword taken from a nearby shop. The shops it reports are compared with those the fixture's
 * data predicts. The expected set is the shops inside a small latitude and longitude box around
 * Berlin whose name or kind contains the keyword, ignoring case. A second test repeats the first
 * under a culture with a decimal comma, so culture-dependent number text in coordinate handling
 * would show up as a different result.
 */
using System.Globalization;
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.LinkedIn;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.Tests.Host;
using Norvilio.Tests.LinkedIn;
using Norvilio.Tests.Shell;

namespace Norvilio.Tests.Google;

/// <summary>
/// GoogleMapBrowserTask has no subclass in the program: this one collects the shops it finds, in the browser pool the
/// LinkedIn module registers, against the stand-in Maps.
/// </summary>
[Collection(LanternCollection.Name)]
public class GoogleMapBrowserTaskTests(LanternHostFixture host, LinkedInFixture fixture) : IClassFixture<LinkedInFixture>, IAsyncLifetime
{
    /// <summary>
    /// Runs before each test and hands the shared host app to the class fixture.
    /// </summary>
    public Task InitializeAsync() => fixture.EnsureStartedAsync(host.App);

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task Collects_the_shops_near_the_place_that_match_the_keyword()
    {
        var berlin = fixture.Sites.D.Places.Single(x => x.Name == "Berlin");
        var near = fixture.Sites.D.Shops.Where(x => Math.Abs(x.Lat - berlin.Lat) < 0.04 && Math.Abs(x.Lon - berlin.Lon) < 0.1).ToList();
        // The keyword comes from the first nearby shop's kind, so at least that shop must appear;
        // the test needs a non-empty near list.
        var keyword = near[0].Kind;
        var task = new ShopSearch { Keyword = keyword };
        await fixture.RunAsync(task);

        var expected = near.Where(x => (x.Name + " " + x.Kind).Contains(keyword, StringComparison.OrdinalIgnoreCase)).ToList();
        // Both sides are sorted, so only the set of names matters, not the order the task reported
        // them in.
        Assert.Equal(expected.Select(x => x.Name).Order(), task.Shops.Select(x => x.Title).Order());
        var shop = task.Shops.Single(x => x.Title == near[0].Name);
        // Location echoes the place passed to SearchAsync, and Keyword echoes the searched
        // keyword.
        Assert.Equal((near[0].Kind, near[0].Phone, "Berlin", keyword), (shop.Kind, shop.Phone, shop.Location, shop.Keyword));
    }

    [Fact]
    public async Task Collects_the_same_shops_under_a_culture_with_a_decimal_comma()
    {
        var culture = CultureInfo.CurrentCulture;
        // The old culture is restored in finally, so later tests on this thread run under the
        // original culture even if this one fails.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            await Collects_the_shops_near_the_place_that_match_the_keyword();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    private sealed class ShopSearch : GoogleMapBrowserTask<LinkedInAccount, LinkedInDbContext>
    {
        public required string Keyword { get; init; }

        public List<GoogleMapShopSearchItem> Shops { get; } = [];

        public override string Name => "地图采集";

        /// <summary>
        /// Selects the browser pool registered under "linkedin" instead of one of the task's own.
        /// </summary>
        protected override string PoolKey => "linkedin";

        protected override Task ExecuteAsync() => SearchAsync("Berlin", Keyword, 1);

        /// <summary>
        /// Keeps every reported item in memory for the assertions.
        /// </summary>
        protected override Task HandleResultAsync(GoogleMapShopSearchItem item)
        {
            Shops.Add(item);
            return Task.CompletedTask;
        }
    }
}
