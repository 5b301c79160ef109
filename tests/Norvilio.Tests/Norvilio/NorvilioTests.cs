/*
 * The HTTP helpers are tested with no network: a fake handler answers each request from a
 * function. Api maps fixed paths to canned replies, and any other path "/NNN" gets status NNN with
 * an empty body. A separate test checks how Policy retries, which exceptions it handles and how
 * many calls it makes.
 */
using System.Net;

namespace Norvilio.Tests.Norvilio;

public class NorvilioTests
{
    /// <summary>
    /// The reply is produced synchronously. An exception thrown by the function escapes from
    /// SendAsync, which is how the tests simulate send failures.
    /// </summary>
    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            => Task.FromResult(respond(request));
    }

    private static HttpClient Client(Func<HttpRequestMessage, HttpResponseMessage> respond)
        => new(new Handler(respond)) { BaseAddress = new Uri("http://127.0.0.1/") };

    private static HttpResponseMessage Reply(int status, string body)
        => new((HttpStatusCode)status) { Content = new StringContent(body) };

    /// <summary>
    /// The last arm parses the path after its slash as the status code, so "/499" is answered with
    /// 499.
    /// </summary>
    private static HttpClient Api() => Client(r => r.RequestUri!.AbsolutePath switch
    {
        "/ok" => Reply(200, """{"error_code":7}"""),
        "/none" => new HttpResponseMessage(HttpStatusCode.NoContent),
        "/null" => Reply(200, "null"),
        "/bad" => Reply(400, """{"error_code":400,"sub_code":1,"error_description":"name"}"""),
        "/html" => Reply(502, "<html>bad gateway</html>"),
        var p => Reply(int.Parse(p[1..]), ""),
    });

    [Fact]
    public async Task Policy_RetriesOnlyHandledExceptionsUpToCount()
    {
        var calls = 0;
        var delays = new List<int>();
        var policy = Policy.Handle<IOException>(e => e.Message == "again")
            .WaitAndRetryAsync(2, i => { delays.Add(i); return TimeSpan.Zero; });
        // The first two calls throw the handled IOException and the third returns 3. The delay
        // function receives 0 and then 1.
        Assert.Equal(3, await policy.ExecuteAsync(() => ++calls < 3 ? throw new IOException("again") : Task.FromResult(calls)));
        Assert.Equal([0, 1], delays);

        calls = 0;
        // A call that always throws runs once plus two retries, which makes 3 calls, and then the
        // IOException surfaces.
        await Assert.ThrowsAsync<IOException>(() => policy.ExecuteAsync(() => { calls++; throw new IOException("again"); }));
        Assert.Equal(3, calls);

        calls = 0;
        var retry = Policy.Handle<IOException>().Retry(5);
        await Assert.ThrowsAsync<FileNotFoundException>(() => retry.ExecuteAsync(_ => { calls++; throw new FileNotFoundException(); }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => retry.ExecuteAsync(_ => { calls++; throw new InvalidOperationException(); }));
        await Assert.ThrowsAsync<OperationCanceledException>(() => retry.ExecuteAsync(() => { calls++; throw new OperationCanceledException(); }));
        // Retry(5) handles FileNotFoundException because it derives from IOException, giving 1 + 5
        // = 6 calls. InvalidOperationException and OperationCanceledException are not handled, so
        // each runs once. The total is 8.
        Assert.Equal(6 + 1 + 1, calls);
    }

    [Fact]
    public async Task RetrySendAsync_SendsTheRequestAgainAfterASecureConnectionError()
    {
        var calls = 0;
        // The first send throws a secure-connection error. The second echoes its X-Try header, and
        // (2, "1") shows the request was sent again carrying exactly one copy of that header.
        using var client = Client(r => ++calls == 1 ? throw new HttpRequestException(HttpRequestError.SecureConnectionError) : Reply(200, r.Headers.GetValues("X-Try").Single()));
        using var request = new HttpRequestMessage(HttpMethod.Get, "/send") { Headers = { { "X-Try", "1" } } };

        using var response = await client.RetrySendAsync(request);

        Assert.Equal((2, "1"), (calls, await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task ReadFromApiResultAsync_MapsResponses()
    {
        using var api = Api();
        // A 200 body is read as the result and a 204 gives null. A JSON error body becomes
        // ApiException with its code, sub code and description as the message. A non-JSON 502
        // becomes error code 500.
        Assert.Equal(7, (await (await api.RetryGetAsync("ok")).ReadFromApiResultAsync<ApiError>())!.ErrorCode);
        Assert.Null(await (await api.RetryGetAsync("none")).ReadFromApiResultAsync<ApiError>());
        var error = await Assert.ThrowsAsync<ApiException>(async () => await (await api.RetryGetAsync("bad")).ReadFromApiResultAsync<ApiError>());
        Assert.Equal((400, 1, "name"), (error.ErrorCode, error.SubCode, error.Message));
        Assert.Equal(500, (await Assert.ThrowsAsync<ApiException>(async () => await (await api.RetryGetAsync("html")).ReadFromApiResultAsync<ApiError>())).ErrorCode);
    }

    [Fact]
    public async Task ReadFromApiNotNullResultAsync_MapsStatusCodes()
    {
        using var api = Api();
        // Read sends a GET and then reads a non-null result. The checks show how it maps replies:
        // a "null" body gives 500, 499 gives cancellation, 408 gives a timeout, and 401 or 403
        // give UnauthorizedAccessException.
        Task Read(string path) => api.GetAsync(path).ContinueWith(t => t.Result.ReadFromApiNotNullResultAsync<ApiError>()).Unwrap();
        Assert.Equal(7, (await (await api.GetAsync("ok")).ReadFromApiNotNullResultAsync<ApiError>()).ErrorCode);
        Assert.Equal(500, (await Assert.ThrowsAsync<ApiException>(() => Read("null"))).ErrorCode);
        await Assert.ThrowsAsync<OperationCanceledException>(() => Read("499"));
        await Assert.ThrowsAsync<TimeoutException>(() => Read("408"));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Read("401"));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Read("403"));
        Assert.Equal(400, (await Assert.ThrowsAsync<ApiException>(() => Read("bad"))).ErrorCode);
    }

    [Fact]
    public async Task EnsureApiSuccessAsync_ThrowsApiExceptionForErrors()
    {
        using var api = Api();
        await (await api.GetAsync("ok")).EnsureApiSuccessAsync();
        // For an error response, the JSON error's sub code is carried into ApiException, and a
        // non-JSON body becomes 500, as in the read tests above.
        Assert.Equal(1, (await Assert.ThrowsAsync<ApiException>(async () => await (await api.GetAsync("bad")).EnsureApiSuccessAsync())).SubCode);
        Assert.Equal(500, (await Assert.ThrowsAsync<ApiException>(async () => await (await api.GetAsync("html")).EnsureApiSuccessAsync())).ErrorCode);
    }

    [Fact]
    public async Task ChunkPutAsync_SendsRangesAndReportsProgress()
    {
        var ranges = new List<string>();
        using var client = Client(r =>
        {
            var range = r.Content!.Headers.ContentRange!;
            ranges.Add($"{range} {r.Content.ReadAsByteArrayAsync().Result.Length}");
            // The handler records each chunk's Content-Range and byte count. It answers 201 once
            // the range ends at the last byte and 308 before that.
            return new HttpResponseMessage(range.To + 1 == range.Length ? HttpStatusCode.Created : HttpStatusCode.PermanentRedirect);
        });
        var progress = new List<long>();
        await client.ChunkPutAsync(new Uri("http://127.0.0.1/u"), new MemoryStream(new byte[35]), null, 10, p => progress.Add(p.Completed));
        await client.ChunkPutAsync(new Uri("http://127.0.0.1/u"), new MemoryStream(new byte[15]), null, 10);
        // For 35 bytes in chunks of 10, the last chunk takes the 5-byte remainder and becomes 15
        // bytes. A 15-byte stream is sent as a single chunk. Progress reports the running total
        // after each chunk: 10, 20, 35.
        Assert.Equal(["bytes 0-9/35 10", "bytes 10-19/35 10", "bytes 20-34/35 15", "bytes 0-14/15 15"], ranges);
        Assert.Equal([10, 20, 35], progress);
    }
}
