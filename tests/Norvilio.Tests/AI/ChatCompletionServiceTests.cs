using Norvilio.Cloud.AI;
using Norvilio.OmniMarket.AI;
using Norvilio.OmniMarket.AI.Services;
using Norvilio.Tests.Cloud;
using SourceGeneration.ChangeTracking;

namespace Norvilio.Tests.AI;

public class ChatCompletionServiceTests(CloudServerFixture server) : IClassFixture<CloudServerFixture>
{
    /// <summary>
    /// A new state per call keeps messages from one test out of another, although the signed-in
    /// server is shared.
    /// </summary>
    private async Task<(AIState, ChatCompletionService)> CreateAsync()
    {
        var state = new AIState();
        return (state, new ChatCompletionService(state, await server.SignedInClientAsync()));
    }

    [Theory]
    [InlineData(AIChatMessageType.Chat)]
    [InlineData(AIChatMessageType.Translate)]
    [InlineData(AIChatMessageType.Creation)]
    public async Task Each_mode_streams_reply_then_usage(AIChatMessageType type)
    {
        var (state, service) = await CreateAsync();
        state.ReasoningEnabled = true;
        // The translation target and word limit set here are what the asserted replies below
        // depend on, e.g. the "[日语] " prefix and exactly 40 characters.
        state.TranslateTarget = "日语";
        state.CreationMaxWords = 40;

        await (type switch
        {
            AIChatMessageType.Translate => service.Translate("今天 天气 很好"),
            AIChatMessageType.Creation => service.Create("推广 智能 手表"),
            _ => service.Chat("介绍 Norvilio 功能"),
        });

        var message = Assert.Single(state.Messages);
        Assert.Equal(type, message.Type);
        Assert.Equal(AIChatMessageStatus.Completed, message.Status);
        Assert.Null(message.Error);
        // Usage arrives after the streamed reply, so a non-null Usage whose total exceeds the
        // reply length shows the stream ran to its end.
        Assert.True(message.Usage!.TotalTokenCount > message.Response!.Length);
        Assert.False(state.IsChatRuning);
        Assert.True(state.ChatResponseTimestamp > 0);
        switch (type)
        {
            case AIChatMessageType.Translate:
                Assert.Equal("[日语] 今天 天气 很好", message.Response);
                break;
            case AIChatMessageType.Creation:
                Assert.Equal(40, message.Response.Length);
                Assert.Contains("手表", message.Response);
                break;
            default:
                Assert.Contains("第1轮", message.Reasoning);
                Assert.Contains("Norvilio", message.Response);
                break;
        }
    }

    [Fact]
    public async Task Chat_sends_the_history_and_the_reasoning_switch()
    {
        var (state, service) = await CreateAsync();
        await service.Chat("你好");
        state.ReasoningEnabled = true;

        // The second call sends the first exchange as history, with reasoning now on; only this
        // message expects reasoning text, marked as round 2.
        await service.Chat("再介绍 一下");

        Assert.Null(state.Messages[0].Reasoning);
        Assert.Contains("第2轮", state.Messages[1].Reasoning);
    }

    [Fact]
    public async Task Stop_cancels_a_running_reply()
    {
        var (state, service) = await CreateAsync();
        state.CreationMaxWords = 200;
        // ChangesAccepted fires on every accepted change; TrySetResult lets repeated firings pass
        // once the first chunk of the reply has landed.
        var started = new TaskCompletionSource();
        ((ICascadingChangeTracking)state).ChangesAccepted += () =>
        {
            if (state.Messages.Count > 0 && state.Messages[0].Response != null) started.TrySetResult();
        };

        var running = service.Create("推广 智能 手表");
        await started.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // A 200-word creation is long enough to be stopped mid-stream, which is why the reply is
        // asserted shorter than 200 and has no usage.
        service.Stop();
        await running;

        var message = state.Messages[0];
        Assert.Equal(AIChatMessageStatus.Cannceled, message.Status);
        Assert.True(message.Response!.Length < 200);
        Assert.Null(message.Usage);
        Assert.False(state.IsChatRuning);
    }

    [Fact]
    public async Task Refusals_fault_the_call_without_adding_a_message()
    {
        var (state, service) = await CreateAsync();
        var running = service.Chat("你好");

        // Sent while the first call still runs; IsFaulted is read without awaiting, so the refusal
        // must fault the task before it yields, wrapped in an AggregateException.
        var busy = service.Translate("再来");

        Assert.True(busy.IsFaulted);
        Assert.Equal("请等待上一次请求完成", busy.Exception!.InnerException!.Message);
        await running;

        // Pushing the stored usage one token past the limit makes the next call refuse, and
        // Assert.Single shows the refused call added no message.
        state.Messages[0].Usage = new() { TotalTokenCount = AITokenLimit.ConversationTokenLimit + 1 };
        var tooLong = service.Create("再来");

        Assert.StartsWith("当前会话上下文长度过长", tooLong.Exception!.InnerException!.Message);
        Assert.Single(state.Messages);
    }

    [Fact]
    public void ToChatMessages_keeps_the_latest_pairs_under_the_token_limit()
    {
        var state = new AIState();
        // Each message counts 6000 tokens; the expected list drops the oldest pair, turns the
        // translation into its request plus an instruction naming the target, and gives the
        // creation with no response only a user entry.
        state.Messages.Add(new() { Request = "最早", Response = "丢弃", Usage = new() { TotalTokenCount = 6000 } });
        state.Messages.Add(new() { Request = "hello", Type = AIChatMessageType.Translate, Translate = "中文", Response = "你好", Usage = new() { TotalTokenCount = 6000 } });
        state.Messages.Add(new() { Request = "手表", Type = AIChatMessageType.Creation, MaxWords = 50, Usage = new() { TotalTokenCount = 6000 } });

        AIChatMessage[] expected =
        [
            new("user", "hello\n 以上内容翻译为中文"),
            new("assistant", "你好"),
            new("user", "手表\n 按以上要求生成文案，字数在50以内"),
        ];
        Assert.Equal(expected, state.ToChatMessages());
    }
}
