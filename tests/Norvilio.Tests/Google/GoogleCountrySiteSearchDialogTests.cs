/*
 * Opens the country-site search dialog in bUnit with MudBlazor's popover and dialog providers
 * rendered, types one keyword line and confirms. The dialog must hand back the same options object
 * it was given. Its SearchKeywords come out split on ASCII and full-width commas and on newlines,
 * trimmed, lowercased and deduplicated in first-seen order.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.Google.Components;

namespace Norvilio.Tests.Google;

public class GoogleCountrySiteSearchDialogTests
{
    [Fact]
    public async Task KeywordsAreSplitLowercasedAndDeduped()
    {
        await using var ctx = new BunitContext();
        ctx.Services.AddMudServices().AddActionDispatcher();
        // Loose mode lets MudBlazor's JavaScript calls succeed without setting up each one.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Render<MudPopoverProvider>();
        var provider = ctx.Render<MudDialogProvider>();
        var options = new GoogleSearchOptions();
        Task<GoogleSearchOptions?> shown = null!;
        // The dialog is shown on the provider's dispatcher. Its task is kept and awaited only
        // after the confirm click, because it completes when the dialog closes.
        await provider.InvokeAsync(() => { shown = ctx.Services.GetRequiredService<IDialogService>().ShowGoogleCountrySiteSearchDialogAsync("全网会员采集", options); });

        provider.Find("input").Change("Sales, 销售，sales\nCTO ");
        provider.FindAll("button").Single(x => x.TextContent.Trim() == "确定").Click();

        Assert.Same(options, await shown);
        Assert.Equal(["sales", "销售", "cto"], options.SearchKeywords);
    }
}
