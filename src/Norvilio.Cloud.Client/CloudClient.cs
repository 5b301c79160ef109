/*
 * Talks to the cloud service over one HttpClient and an optional SignalR hub connection. The
 * constructor fixes the base address and adds app and device headers to every request. Setting
 * AccessToken also sets or clears the Bearer header, and the hub reads the token through a
 * callback. StartAsync must succeed before the streaming AI methods are used.
 */
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.SignalR.Client;
using Norvilio.Cloud.AI;

namespace Norvilio.Cloud.Client;

/// <summary>
/// 云服务客户端：令牌、账户、设备、应用上下文，以及实时连接（Connect）上的 AI 流。
/// 持有 <see cref="AccessToken"/> 与连接，须以单例共享。
/// </summary>
public class CloudClient
{
    private readonly HttpClient _http;
    private HubConnection? _connection;
    private string? _accessToken;

    public CloudClient(CloudClientOptions options)
    {
        _http = new HttpClient { BaseAddress = new Uri(options.Url.TrimEnd('/') + "/") };
        var headers = _http.DefaultRequestHeaders;
        headers.Add("X-App-Id", options.AppId.ToString());
        headers.Add("X-App-Version", options.Version?.ToString());
        // The device id is a GUID built from the MD5 hash of the machine name, so the same name
        // yields the same id on every run.
        headers.Add("X-Device-Id", new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString());
        headers.Add("X-Device-Title", Environment.MachineName);
        headers.Add("X-Device-Manufacturer", RuntimeInformation.OSDescription);
    }

    public string? AccessToken
    {
        get => _accessToken;
        set
        {
            _accessToken = value;
            // Setting null removes the Authorization header, so later requests are sent without a
            // token.
            _http.DefaultRequestHeaders.Authorization = value is null ? null : new("Bearer", value);
        }
    }

    private HubConnection Connection => _connection ?? throw new InvalidOperationException("未连接服务器");

    /// <summary>
    /// 申请令牌，grantType 为 "password"（code 即密码）或 "vcode"（code 即验证码）；成功后即为当前令牌。
    /// </summary>
    public async Task<string> RequestTokenAsync(string username, string code, string grantType)
    {
        using var response = await _http.RetryPostAsFormAsync("token",
        [
            new("grant_type", grantType),
            new("username", username),
            new(grantType is "password" ? "password" : "code", code)
        ]);
        var token = await response.ReadFromApiResultAsync<TokenResult>();
        return AccessToken = token!.AccessToken;
    }

    public async Task RevokeTokenAsync()
    {
        using var response = await _http.RetryPostAsync("token/revoke");
        await response.EnsureApiSuccessAsync();
        // AccessToken is cleared only after EnsureApiSuccessAsync returns, so an exception there
        // keeps the old token.
        AccessToken = null;
    }

    /// <summary>
    /// 验证当前令牌与本机设备。
    /// </summary>
    public async Task ValidateDeviceAsync()
    {
        using var response = await _http.RetryPostAsync("clients/validate");
        await response.EnsureApiSuccessAsync();
    }

    /// <summary>
    /// 以当前令牌建立实时连接；令牌无效时抛出状态码为 401 的 <see cref="HttpRequestException"/>。
    /// </summary>
    public async Task StartAsync()
    {
        // The old connection is disposed first, so a restart drops it even when the new start
        // fails.
        await StopAsync();
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(_http.BaseAddress!, "connect"), o => o.AccessTokenProvider = () => Task.FromResult(AccessToken))
            .Build();
        try
        {
            await connection.StartAsync();
        }
        catch
        {
            // A connection that fails to start is disposed and the error rethrown, which leaves
            // _connection null after the StopAsync above.
            await connection.DisposeAsync();
            throw;
        }
        _connection = connection;
    }

    public async Task StopAsync()
    {
        // Interlocked.Exchange takes the connection and clears the field in one step, so two
        // overlapping stops dispose it only once.
        var connection = Interlocked.Exchange(ref _connection, null);
        if (connection is not null)
        {
            await connection.DisposeAsync();
        }
    }

    public async Task<AppContextInfo> GetAppContext()
    {
        using var response = await _http.RetryGetAsync("app/context");
        return (await response.ReadFromApiResultAsync<AppContextInfo>())!;
    }

    /// <summary>
    /// 客户端信息；id 为空时为本机设备。
    /// </summary>
    public async Task<AppClientInfo> GetClientInfoAsync(Guid id)
    {
        using var response = await _http.RetryGetAsync($"clients/{id}");
        return (await response.ReadFromApiResultAsync<AppClientInfo>())!;
    }

    public async Task SetPassword(string password)
    {
        using var response = await _http.RetryPutAsJsonAsync("users/me/password", new { password });
        await response.EnsureApiSuccessAsync();
    }

    public async Task SendVerificationCodeAsync(string username, string codeType)
    {
        using var response = await _http.RetryPostAsJsonAsync("verification-codes", new { userName = username, type = codeType });
        await response.EnsureApiSuccessAsync();
    }

    public async Task SignUpAsync(AuthSignUpRequest request)
    {
        using var response = await _http.RetryPostAsJsonAsync("users", request);
        await response.EnsureApiSuccessAsync();
    }

    /// <summary>
    /// 下载一个随机头像到临时目录，返回文件路径。
    /// </summary>
    public async Task<string> DownloadRandomAvatarAsync(CancellationToken cancellationToken)
    {
        // Calls GetAsync directly with the cancellation token and writes the bytes to a new
        // uniquely named .png file in the temp folder; deleting the file is left to the caller.
        using var response = await _http.GetAsync("avatars/random", cancellationToken);
        await response.EnsureApiSuccessAsync();
        var path = Path.Combine(Path.GetTempPath(), $"avatar-{Guid.NewGuid():N}.png");
        await File.WriteAllBytesAsync(path, await response.Content.ReadAsByteArrayAsync(cancellationToken), cancellationToken);
        return path;
    }

    public IAsyncEnumerable<AIChatStreamingUpdate> ChatStreaming(List<AIChatMessage> messages, bool reasoning, CancellationToken cancellationToken = default)
        => Connection.StreamAsync<AIChatStreamingUpdate>("Chat", messages, reasoning, cancellationToken);

    public IAsyncEnumerable<AIChatStreamingUpdate> TranslateStreaming(string text, string targetLanguage, CancellationToken cancellationToken = default)
        => Connection.StreamAsync<AIChatStreamingUpdate>("Translate", text, targetLanguage, cancellationToken);

    public IAsyncEnumerable<AIChatStreamingUpdate> CreationStreaming(string text, int maxWords, CancellationToken cancellationToken = default)
        => Connection.StreamAsync<AIChatStreamingUpdate>("Creation", text, maxWords, cancellationToken);

    private sealed record TokenResult([property: JsonPropertyName("access_token")] string AccessToken);
}
