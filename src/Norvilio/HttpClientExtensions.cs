/*
 * Extension methods that wrap HttpClient calls in a retry policy, upload a stream as ranged PUT
 * chunks, and turn API responses into typed results or exceptions. Every Retry method retries only
 * an HttpRequestException whose HttpRequestError is SecureConnectionError, waiting a fixed delay
 * between attempts. Each one returns an awaitable set with ConfigureAwait(false). The
 * ChunkPutAsync overloads all lead to one loop that reads the stream in order into pooled buffers
 * and sends each slice through UploadChunkAsync, which itself uses RetryPutAsync.
 * EnsureApiSuccessAsync and the ReadFromApi methods read an error body as ApiError and raise it
 * through ApiErrorExtensions.Throw; a body that is not valid JSON becomes the generic error
 * instead.
 */
using System.Buffers;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Norvilio;

public static class HttpClientExtensions
{
    /// <summary>
    /// Any fault becomes a null stream rather than an exception, whether it comes from a non-TLS
    /// error or from a TLS error that outlasts every retry.
    /// </summary>
    public static ConfiguredTaskAwaitable<Stream?> RetryGetStreamAndIgnoreExceptionAsync(
        this HttpClient httpClient, string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        // A null delay means the retries run back to back with no wait.
        delay ??= TimeSpan.Zero;
        // retryCount counts retries after the first attempt, so the default 3 allows up to 4
        // attempts. Any other exception ends the call on its first occurrence.
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.GetStreamAsync(requestUri, ct).ConfigureAwait(false),
                cancellationToken)
            .ContinueWith(t => t.IsFaulted ? null : t.Result).ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<Stream> RetryGetStreamAsync(
        this HttpClient httpClient, string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.GetStreamAsync(requestUri, ct).ConfigureAwait(false),
                cancellationToken).ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryGetAsync(
        this HttpClient httpClient, string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.GetAsync(requestUri, ct).ConfigureAwait(false), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The same HttpContent instance is sent on every attempt; the caller creates it and must
    /// dispose of it.
    /// </summary>
    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryPutAsync(
        this HttpClient httpClient, Uri requestUri,
        HttpContent content,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.PutAsync(requestUri, content, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryPutAsJsonAsync<T>(
        this HttpClient httpClient, string requestUri,
        T content,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.PutAsJsonAsync(requestUri, content, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryPostAsync(
        this HttpClient httpClient, string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        // This overload sends a POST with no body at all.
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.PostAsync(requestUri, null, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The body comes from a factory, so each attempt gets a fresh HttpContent instead of reusing
    /// one that was already sent.
    /// </summary>
    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryPostAsync(
        this HttpClient httpClient, string requestUri, Func<HttpContent?> content,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct =>
            {
                // A null factory, or a factory that returns null, sends no body. The content is
                // disposed when its attempt ends, success or failure.
                using var body = content?.Invoke();
                return await httpClient.PostAsync(requestUri, body, ct).ConfigureAwait(false);
            }, cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<T?> RetryGetFromJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.GetFromJsonAsync<T>(requestUri, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryPostAsJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        T content,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(
                async ct => await httpClient.PostAsJsonAsync(requestUri, content, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryPostAsFormAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string?>>? formData,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct =>
            {
                // Form content and request are rebuilt on each attempt from formData. Null
                // formData sends a POST with no body.
                using var content = formData is null ? null : new FormUrlEncodedContent(formData);
                using var request = new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
                return await httpClient.SendAsync(request, ct).ConfigureAwait(false);
            }, cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetryDeleteAsync(
        this HttpClient httpClient, string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.DeleteAsync(requestUri, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable<T?> RetryDeleteFromJsonAsync<T>(
        this HttpClient httpClient, string requestUri,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(async ct => await httpClient.DeleteFromJsonAsync<T>(requestUri, ct).ConfigureAwait(false),
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The caller's request is never sent itself, only copies of it, so the caller still owns it
    /// and disposes of it.
    /// </summary>
    public static ConfiguredTaskAwaitable<HttpResponseMessage> RetrySendAsync(
        this HttpClient httpClient,
        HttpRequestMessage request,
        int retryCount = 3,
        TimeSpan? delay = default,
        CancellationToken cancellationToken = default)
    {
        delay ??= TimeSpan.Zero;
        return Policy
            .Handle<HttpRequestException>(e => e.HttpRequestError is HttpRequestError.SecureConnectionError)
            .WaitAndRetryAsync(retryCount, _ => delay.Value)
            .ExecuteAsync(ct => httpClient.SendAsync(Copy(request), ct), cancellationToken)
            .ConfigureAwait(false);
    }

    // 同一个请求消息只能发送一次，每次尝试发送一个副本（内容相同）
    private static HttpRequestMessage Copy(HttpRequestMessage request)
    {
        // Content is shared rather than rebuilt, so the content headers travel with it. Only
        // request-level headers need copying below.
        var copy = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Content = request.Content,
            Version = request.Version,
            VersionPolicy = request.VersionPolicy
        };
        foreach (var header in request.Headers) copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
        // The cast is needed because HttpRequestOptions takes arbitrary values only through its
        // IDictionary<string, object?> interface.
        foreach (var option in request.Options) ((IDictionary<string, object?>)copy.Options)[option.Key] = option.Value;
        return copy;
    }

    /// <summary>
    /// String URIs go through CreateUri. This overload sends no Content-Type and uses the default
    /// chunk size.
    /// </summary>
    public static Task ChunkPutAsync(this HttpClient httpClient, string uploadUri, Stream stream,
        Action<FileUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
        => httpClient.ChunkPutAsync(CreateUri(uploadUri), stream, null, progress, cancellationToken);

    public static Task ChunkPutAsync(this HttpClient httpClient, string uploadUri, Stream stream,
        string? contentType,
        Action<FileUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
        => httpClient.ChunkPutAsync(CreateUri(uploadUri), stream, contentType, progress, cancellationToken);

    /// <summary>
    /// The default chunk size is 8388608 bytes (8 MiB).
    /// </summary>
    public static Task ChunkPutAsync(
        this HttpClient httpClient, Uri uploadUri, Stream stream,
        string? contentType,
        Action<FileUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
        => httpClient.ChunkPutAsync(uploadUri, stream, contentType, 8388608, progress, cancellationToken);

    /// <summary>
    /// Plans the chunks from stream.Length, so the stream must support Length. The response from
    /// the last chunk is disposed here, so this method reports failure only by throwing.
    /// </summary>
    public static async Task ChunkPutAsync(
        this HttpClient httpClient, Uri uploadUri, Stream stream,
        string? contentType,
        int chunkSize,
        Action<FileUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        int chunkCount;
        var totalSize = stream.Length;
        // Anything up to two chunks in size goes as one request. With the default 8 MiB, a 16 MiB
        // stream is a single PUT.
        if (totalSize <= 2 * chunkSize)
        {
            chunkSize = (int)totalSize;
            chunkCount = 1;
        }
        else
        {
            // Floor division: the remainder is added to the last chunk rather than sent on its
            // own. Example: 20 MiB at 8 MiB gives floor(2.5) = 2 chunks, of 8 MiB and then 12 MiB.
            chunkCount = (int)Math.Floor((double)totalSize / chunkSize);
        }

        using var response = await httpClient.ChunkPutAsync(uploadUri, stream, contentType, totalSize, chunkSize, chunkCount, progress,
            cancellationToken);
    }

    /// <summary>
    /// Here the caller supplies the plan. The loop trusts totalSize and reads exactly that many
    /// bytes, not stream.Length.
    /// </summary>
    public static async Task ChunkPutAsync(
        this HttpClient httpClient, string uploadUri, Stream stream, string? contentType,
        long totalSize,
        int chunkSize,
        int chunkCount,
        Action<FileUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        using var response = await httpClient.ChunkPutAsync(CreateUri(uploadUri), stream, contentType, totalSize, chunkSize, chunkCount,
            progress, cancellationToken);
    }

    /// <summary>
    /// Reads from the stream's current position and sends consecutive byte ranges. Responses from
    /// middle chunks are disposed at once. The response from the last chunk is returned undisposed,
    /// and the caller owns it.
    /// </summary>
    public static async Task<HttpResponseMessage> ChunkPutAsync(
        this HttpClient httpClient, Uri uploadUri, Stream stream, string? contentType,
        long totalSize,
        int chunkSize,
        int chunkCount,
        Action<FileUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        byte[]? chunkBuffer = null;
        long start = 0;
        HttpResponseMessage? response = null;

        for (int i = 0; i < chunkCount; i++)
        {
            // The last chunk takes every remaining byte, so it can be larger than chunkSize.
            if (i >= chunkCount - 1)
            {
                var bufferLength = (int)(totalSize - start);
                // A buffer rented for the middle chunks is too small for a larger last chunk, so
                // it goes back to the pool and a bigger one is rented. Otherwise it is reused.
                if (bufferLength > chunkSize && chunkBuffer is not null)
                {
                    ArrayPool<byte>.Shared.Return(chunkBuffer);
                    chunkBuffer = null;
                }

                // Rent can return a longer array than asked for, so the exact length is always
                // passed on with the buffer.
                chunkBuffer ??= ArrayPool<byte>.Shared.Rent(bufferLength);

                try
                {
                    // ReadExactlyAsync throws EndOfStreamException if the stream ends before
                    // bufferLength bytes are read.
                    await stream.ReadExactlyAsync(chunkBuffer.AsMemory(0, bufferLength), cancellationToken)
                        .ConfigureAwait(false);

                    // For an empty stream the whole plan is a single chunk of 0 bytes, so end is
                    // -1. UploadChunkAsync then sends the range form without start and end.
                    var end = totalSize - 1;
                    response = await UploadChunkAsync(httpClient, uploadUri, chunkBuffer, bufferLength, contentType,
                        totalSize, start, end, cancellationToken).ConfigureAwait(false);
                    start += bufferLength;
                }
                finally
                {
                    // This is where the pooled buffer goes back to the pool, once the final chunk
                    // is done.
                    ArrayPool<byte>.Shared.Return(chunkBuffer);
                }
            }
            else
            {
                // All middle chunks share one buffer, rented on the first pass.
                chunkBuffer ??= ArrayPool<byte>.Shared.Rent(chunkSize);

                await stream.ReadExactlyAsync(chunkBuffer.AsMemory(0, chunkSize), cancellationToken).ConfigureAwait(false);

                var end = start + chunkSize - 1;
                using (await UploadChunkAsync(httpClient, uploadUri, chunkBuffer, chunkSize, contentType, totalSize,
                           start, end, cancellationToken).ConfigureAwait(false))
                {
                    // start moves forward only after the chunk's PUT has been accepted, so a
                    // failed chunk never counts toward progress.
                    start += chunkSize;
                }
            }

            // Completed is cumulative. In the 20 MiB example the callback sees 8 MiB and then 20
            // MiB, each out of 20 MiB.
            progress?.Invoke(new FileUploadProgress { Completed = start, Total = totalSize });
        }

        return response!;
    }

    /// <summary>
    /// RelativeOrAbsolute lets a relative path resolve against HttpClient.BaseAddress.
    /// </summary>
    private static Uri CreateUri(string uri) => new(uri, UriKind.RelativeOrAbsolute);

    /// <summary>
    /// Returns quietly on a 2xx status. Otherwise it always throws: an ApiException built from the
    /// error body, or the generic error if the body is not valid JSON or is JSON null.
    /// </summary>
    public static async Task EnsureApiSuccessAsync(this HttpResponseMessage response,
        CancellationToken cancellationToken = default)
    {
        if (response.IsSuccessStatusCode)
            return;

        try
        {
            (await response.Content.ReadFromJsonAsync<ApiError>(cancellationToken).ConfigureAwait(false)).Throw();
        }
        catch (JsonException)
        {
            ApiException.ThrowSomethingWentWrong();
        }
    }

    /// <summary>
    /// A 204 response or a JSON null body gives default(T). Error statuses are turned into
    /// exceptions just as in EnsureApiSuccessAsync.
    /// </summary>
    public static async Task<T?> ReadFromApiResultAsync<T>(this HttpResponseMessage response,
        CancellationToken cancellationToken = default)
    {
        // 204 is checked before success so that the empty body is never handed to the JSON parser.
        if (response.StatusCode is HttpStatusCode.NoContent)
            return default;

        if (response.IsSuccessStatusCode)
        {
            try
            {
                return await response.Content.ReadFromJsonAsync<T>(cancellationToken).ConfigureAwait(false);
            }
            catch (JsonException)
            {
                // These return statements only satisfy the compiler; the helper has already
                // thrown.
                ApiException.ThrowSomethingWentWrong();
                return default;
            }
        }

        ApiError? error;
        try
        {
            error = await response.Content.ReadFromJsonAsync<ApiError>(cancellationToken).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            ApiException.ThrowSomethingWentWrong();
            return default;
        }

        // A null error (a body of JSON null) goes to the generic exception inside Throw.
        error.Throw();
        return default;
    }

    /// <summary>
    /// Like ReadFromApiResultAsync, but a null result throws. A 204 with an empty body fails JSON
    /// parsing and so also ends in the generic error. Some statuses map to standard .NET exceptions
    /// before any error body is read.
    /// </summary>
    public static async Task<T> ReadFromApiNotNullResultAsync<T>(this HttpResponseMessage response,
        CancellationToken cancellationToken = default)
    {
        if (response.IsSuccessStatusCode)
        {
            T? result;
            try
            {
                result = await response.Content.ReadFromJsonAsync<T>(cancellationToken).ConfigureAwait(false);
            }
            catch (JsonException)
            {
                ApiException.ThrowSomethingWentWrong();
                return default!;
            }

            // Covers a success body of JSON null, which deserializes without error.
            if (result is null)
            {
                ApiException.ThrowSomethingWentWrong();
            }

            return result;
        }

        // Status 499 is reported as cancellation, without reading the body.
        if (response.StatusCode == (HttpStatusCode)499)
        {
            throw new OperationCanceledException();
        }

        if (response.StatusCode is HttpStatusCode.RequestTimeout)
        {
            throw new TimeoutException();
        }

        // Both 401 and 403 become the same exception, so the caller cannot tell them apart.
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            throw new UnauthorizedAccessException();
        }

        ApiError? error;
        try
        {
            error = await response.Content.ReadFromJsonAsync<ApiError>(cancellationToken).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            ApiException.ThrowSomethingWentWrong();
            return default!;
        }

        error.Throw();
        return default!;
    }

    /// <summary>
    /// Sends one slice of the pooled buffer with a Content-Range header, through the retrying PUT.
    /// The response is handed back when the status is 2xx or 308. Any other status throws.
    /// </summary>
    internal static async Task<HttpResponseMessage> UploadChunkAsync(
        HttpClient httpClient,
        Uri uploadUri,
        byte[] data, int dataLength,
        string? contentType,
        long totalSize,
        long start,
        long end,
        CancellationToken cancellationToken)
    {
        // Only the first dataLength bytes are sent, because a rented array may be longer than the
        // data it holds.
        using var content = new ByteArrayContent(data, 0, dataLength);
        if (contentType is not null)
        {
            content.Headers.ContentType =
                new MediaTypeHeaderValue(contentType);
        }

        content.Headers.ContentRange = end < start
            ? new ContentRangeHeaderValue(totalSize)
            : new ContentRangeHeaderValue(start, end, totalSize);

        // The PUT is retried up to 3 more times on TLS failures, with no wait between attempts.
        var result = await httpClient.RetryPutAsync(uploadUri, content, 3, cancellationToken: cancellationToken);
        // 308 counts as an accepted chunk, the same as 2xx.
        if (result.IsSuccessStatusCode || result.StatusCode == HttpStatusCode.PermanentRedirect)
        {
            return result;
        }

        // For any other status, EnsureSuccessStatusCode throws HttpRequestException, and the using
        // block disposes of the response as the exception leaves.
        using (result) result.EnsureSuccessStatusCode();
        return result;
    }
}
