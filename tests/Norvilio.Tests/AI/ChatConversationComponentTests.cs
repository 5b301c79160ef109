/*
 * Renders ChatConversationComponent with bUnit and checks that a send refused by
 * ChatCompletionService ends in a MudBlazor snackbar, with no exception and no new message.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Norvilio.Cloud.Client;
using Norvilio.OmniMarket.AI;
using Norvilio.OmniMarket.AI.Components.Shared;
using Norvilio.OmniMarket.AI.Services;

namespace Norvilio.Tests.AI;

public class ChatConversationComponentTests
{
    [Fact]
    public async Task Refused_request_shows_a_snackbar_instead_of_throwing()
    {
        await using var ctx = new BunitContext();
        var state = new AIState();
        // This message's usage is over the limit, so the send is refused before the client is
        // contacted.
        state.Messages.Add(new() { Request = "旧", Usage = new() { TotalTokenCount = AITokenLimit.ConversationTokenLimit + 1 } });
        ctx.Services.AddMudServices().AddActionDispatcher().AddSingleton(state)
            .AddSingleton(new ChatCompletionService(state, new CloudClient(new CloudClientOptions { Url = "http://127.0.0.1:9/api/v3" })));
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The popover provider is rendered because the MudBlazor inputs and buttons of the
        // component need one.
        ctx.Render<MudPopoverProvider>();
        var chat = ctx.Render<ChatConversationComponent>();

        chat.Find("textarea").Input("继续");
        chat.FindAll("button").Single(x => x.TextContent.Contains("发送")).Click();

        Assert.Contains(ctx.Services.GetRequiredService<ISnackbar>().ShownSnackbars, x => x.Message.StartsWith("当前会话上下文长度过长"));
        Assert.Single(state.Messages);
    }
}
