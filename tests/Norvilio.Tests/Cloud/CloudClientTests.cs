/*
 * Drives CloudClient against the cloud server the fixture starts in-process. It checks the
 * streaming AI calls, their cancellation, and how token and HTTP failures reach the caller. Every
 * test but the last signs up a fresh account through SignedInClientAsync. Streams are drained
 * fully with ReadAll before any assertion, and Text joins one field of the updates in stream
 * order.
 */
using System.Net;
using Norvilio.Cloud.AI;
using Norvilio.Cloud.Client;

namespace Norvilio.Tests.Cloud;

public class CloudClientTests(CloudServerFixture server) : IClassFixture<CloudServerFixture>
{
    private static async Task<List<AIChatStreamingUpdate>> ReadAll(IAsyncEnumerable<AIChatStreamingUpdate> stream)
    {
        var updates = new List<AIChatStreamingUpdate>();
        // Every update is collected, so a server error or cancellation raised while enumerating
        // surfaces as an exception from ReadAll.
        await foreach (var update in stream) updates.Add(update);
        return updates;
    }

    private static string Text(IEnumerable<AIChatStreamingUpdate> updates, Func<AIChatStreamingUpdate, string?> part)
        => string.Concat(updates.Select(part));

    [Fact]
    public async Task Chat_streams_reasoning_then_reply_then_usage()
    {
        var client = await server.SignedInClientAsync();
        List<AIChatMessage> messages = [new("user", "你好"), new("assistant", "你好！"), new("user", "介绍 Norvilio 的功能")];

        var updates = await ReadAll(client.ChatStreaming(messages, true, CancellationToken.None));

        var reasoning = Text(updates, x => x.ReasoningContent);
        Assert.Contains("第2轮", reasoning);
        Assert.Contains("Norvilio", Text(updates, x => x.Content));
        // The last reasoning update must come before the first content update. If no content
        // arrived, FindIndex returns -1 and the check fails.
        Assert.True(updates.FindLastIndex(x => x.ReasoningContent != null) < updates.FindIndex(x => x.Content != null));
        // Usage is expected on the final update, and its token total must exceed the character
        // count of the reasoning text.
        Assert.True(updates[^1].Usage!.TotalTokenCount > reasoning.Length);
        Assert.Equal(1, updates.Count(x => x.Usage != null));

        // Same history with reasoning turned off; then no update may carry reasoning content.
        var plain = await ReadAll(client.ChatStreaming(messages, false, CancellationToken.None));
        Assert.DoesNotContain(plain, x => x.ReasoningContent != null);
    }

    [Fact]
    public async Task Translate_and_creation_follow_the_request()
    {
        var client = await server.SignedInClientAsync();

        var translated = await ReadAll(client.TranslateStreaming("今天 天气 很好", "英语", CancellationToken.None));
        Assert.Equal("[英语] 今天 天气 很好", Text(translated, x => x.Content));
        Assert.NotNull(translated[^1].Usage);

        var created = await ReadAll(client.CreationStreaming("推广 智能 手表", 30, CancellationToken.None));
        var copy = Text(created, x => x.Content);
        // 30 is the requested length, and the copy must match it exactly in UTF-16 characters.
        Assert.Equal(30, copy.Length);
        Assert.Contains("手表", copy);
        Assert.NotNull(created[^1].Usage);
    }

    [Fact]
    public async Task Server_error_reaches_the_caller_as_exception_text()
    {
        var client = await server.SignedInClientAsync();
        // A whitespace-only message is rejected by the server. The error arrives as an exception
        // whose message ends with the server exception's type suffix and its text.
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => ReadAll(client.ChatStreaming([new("user", " ")], false, CancellationToken.None)));
        Assert.EndsWith("Exception: 消息不能为空", ex.Message);
    }

    [Fact]
    public async Task Cancelling_stops_a_running_stream()
    {
        var client = await server.SignedInClientAsync();
        using var cts = new CancellationTokenSource();
        var received = 0;

        await Assert.ThrowsAnyAsync<OperationCanceledException>(async () =>
        {
            // A length of 500 keeps the stream running well past the two updates the test reads.
            await foreach (var _ in client.CreationStreaming("写一段很长的文案", 500, cts.Token))
            {
                // Cancelling right after the second update must stop the loop, so received stays
                // at 2.
                if (++received == 2) cts.Cancel();
            }
        });
        Assert.Equal(2, received);
    }

    [Fact]
    public async Task Refused_token_fails_start_with_401()
    {
        var client = await server.SignedInClientAsync();
        var token = client.AccessToken;
        // The connection is stopped and the token revoked on the server. Then the old token string
        // is put back, so StartAsync presents a revoked token.
        await client.StopAsync();
        await client.RevokeTokenAsync();

        client.AccessToken = token;
        var ex = await Assert.ThrowsAsync<HttpRequestException>(client.StartAsync);
        Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
    }

    [Fact]
    public async Task Http_error_becomes_ApiException()
    {
        var client = server.CreateClient();
        // No account named "nobody" exists; the server's error message becomes
        // ApiException.Message.
        var ex = await Assert.ThrowsAsync<ApiException>(() => client.RequestTokenAsync("nobody", "x", "password"));
        Assert.Equal("用户名或密码错误", ex.Message);
    }
}
