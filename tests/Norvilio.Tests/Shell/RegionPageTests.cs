/*
 * Renders the region page with MudBlazor services and loose JS interop, checks its full table row
 * count, then types a code into the search box and expects one matching row.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Norvilio.OmniMarket.CodeTables.Components;

namespace Norvilio.Tests.Shell;

public class RegionPageTests : BunitContext
{
    [Fact]
    public void ListsAllRegionsAndSearchFiltersThem()
    {
        Services.AddMudServices();
        JSInterop.Mode = JSRuntimeMode.Loose;
        var page = Render<RegionPage>();
        Assert.Equal(252, page.FindAll("tbody tr").Count);

        page.Find("input").Input("CHN");

        // WaitForAssertion retries until a single row remains, since the rerender after input may
        // not be immediate.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Contains("中国", page.Find("tbody tr").TextContent);
    }
}
