/*
 * Calls LinkedIn's JSON search endpoints with an account's cookies and yields results page by
 * page. The constructor keeps only cookies whose domain ends with linkedin.com, sends them as one
 * Cookie header and uses JSESSIONID without quotes as the csrf-token. SearchAsync builds the query
 * once from non-blank filters, then requests pages until one comes back empty or the reported
 * total is reached. CreateHandler copies host mapping rules from an environment variable so that
 * requests route the same way as the account's browser.
 */
namespace Norvilio.OmniMarket.LinkedIn.Services;

using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Norvilio.Automation;

/// <summary>
/// 以账号浏览器的会话（Cookie li_at 与 JSESSIONID）调用领英网页版的搜索接口，每页结果一批。
/// </summary>
internal partial class LinkedInApiService : IDisposable
{
    /// <summary>
    /// Used both as the count per request and as the step for start.
    /// </summary>
    private const int PageSize = 10;
    private readonly HttpClient _http;

    public LinkedInApiService(IReadOnlyList<AutomaCookie> cookies)
    {
        var linkedIn = cookies.Where(x => x.Domain.TrimStart('.').EndsWith("linkedin.com", StringComparison.OrdinalIgnoreCase)).ToList();
        _http = new HttpClient(CreateHandler()) { BaseAddress = new Uri("https://www.linkedin.com/voyager/api/") };
        var headers = _http.DefaultRequestHeaders;
        // The handler has UseCookies off, so this header is the only source of cookies sent.
        headers.Add("Cookie", string.Join("; ", linkedIn.Select(x => $"{x.Name}={x.Value}")));
        // A quoted value such as "\"ajax:1\"" becomes ajax:1; without JSESSIONID the token is
        // empty.
        headers.Add("csrf-token", linkedIn.FirstOrDefault(x => x.Name == "JSESSIONID")?.Value.Trim('"') ?? string.Empty);
        headers.Add("x-restli-protocol-version", "2.0.0");
        headers.Accept.ParseAdd("application/json");
    }

    public IAsyncEnumerable<IReadOnlyList<LinkedInDataPeople>> SearchPeopleAsync(SearchPeopleOptions options, CancellationToken cancellationToken)
        => SearchAsync<PeopleElement, LinkedInDataPeople>("search/people", [
            ("keywords", options.Keyword), ("company", options.Company), ("title", options.Title),
            ("currentCompany", Join(options.CurrentCompanies)), ("pastCompany", Join(options.PastCompanies)),
            ("geoUrn", Join(options.GeoUrns)), ("industry", Join(options.Industries)),
            ("profileLanguage", Join(options.ProfileLanguages)), ("serviceCategory", Join(options.ServiceCategories))],
            x => new() { Name = x.Name, Urn = x.Urn, Url = x.Url, Summary = x.Summary, AvatarUrl = x.AvatarUrl, Location = x.Location, Job = x.Job, Insights = x.Insights },
            cancellationToken);

    public IAsyncEnumerable<IReadOnlyList<LinkedInDataCompany>> SearcCompanyAsync(SearchCompanyOptions options, CancellationToken cancellationToken)
        => SearchAsync<CompanyElement, LinkedInDataCompany>("search/companies", [
            ("keywords", options.Keyword), ("companyHqGeo", Join(options.GeoUrns)), ("companySize", Join(options.CompanySize)),
            ("industryCompanyVertical", Join(options.Industries)), ("hasJobs", Join(options.HasJobs))],
            x => new() { Name = x.Name, Urn = x.Urn, Url = x.Url, Summary = x.Summary, AvatarUrl = x.AvatarUrl, Description = x.Description, Followers = x.Followers },
            cancellationToken);

    private async IAsyncEnumerable<IReadOnlyList<TData>> SearchAsync<TElement, TData>(string path, (string Name, string? Value)[] filters,
        Func<TElement, TData> convert, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Example: Keyword "a b" with a blank Title gives "&keywords=a%20b"; blank filters are
        // left out.
        var query = string.Concat(filters.Where(x => !string.IsNullOrWhiteSpace(x.Value)).Select(x => $"&{x.Name}={Uri.EscapeDataString(x.Value!)}"));
        for (var start = 0; ; start += PageSize)
        {
            using var response = await _http.GetAsync($"{path}?start={start}&count={PageSize}{query}", cancellationToken);
            // 401 and 403 are reported as invalid cookies before the general status check.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                throw new Exception("账号Cookie无效");
            }
            response.EnsureSuccessStatusCode();
            var page = (await response.Content.ReadFromJsonAsync<SearchResult<TElement>>(cancellationToken))!;
            // An empty page ends the search even if the total claims more results.
            if (page.Elements.Count == 0) yield break;
            yield return page.Elements.Select(convert).ToList();
            // Example: a total of 25 fetches start 0, 10 and 20, then stops because 20 + 10 >= 25.
            if (start + PageSize >= page.Paging.Total) yield break;
        }
    }

    /// <summary>
    /// A null or empty array becomes null, which SearchAsync then drops from the query.
    /// </summary>
    private static string? Join(string[]? ids) => ids is { Length: > 0 } ? string.Join(',', ids) : null;

    /// <summary>
    /// 与账号浏览器相同的主机映射：WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS 中的 --host-resolver-rules（MAP 主机 目标[:端口]），
    /// 以及 --ignore-certificate-errors；没有设置时直接连接。
    /// </summary>
    private static SocketsHttpHandler CreateHandler()
    {
        var handler = new SocketsHttpHandler { UseCookies = false, AutomaticDecompression = DecompressionMethods.All };
        var arguments = Environment.GetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS") ?? string.Empty;
        var rules = HostResolverRules().Match(arguments) is { Success: true } m
            ? MapRule().Matches(m.Groups[1].Value).Select(x => (Host: x.Groups[1].Value, Target: x.Groups[2].Value, Port: x.Groups[3].Value)).ToList()
            : [];
        // With no rules the default handler is returned before the certificate flag is checked.
        if (rules.Count == 0) return handler;
        handler.ConnectCallback = async (context, cancellationToken) =>
        {
            var (host, port) = (context.DnsEndPoint.Host, context.DnsEndPoint.Port);
            // The first matching rule wins. "*.x" matches hosts that end in ".x" but not "x"
            // itself. When nothing matches, the default tuple has a null Target, which is how no
            // match is detected.
            if (rules.FirstOrDefault(x => x.Host == host || x.Host.StartsWith("*.") && host.EndsWith(x.Host[1..])) is { Target: not null } rule)
            {
                (host, port) = (rule.Target, rule.Port.Length > 0 ? int.Parse(rule.Port) : port);
            }
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            await socket.ConnectAsync(host, port, cancellationToken);
            // ownsSocket makes disposing the stream also close the socket.
            return new NetworkStream(socket, ownsSocket: true);
        };
        if (arguments.Contains("--ignore-certificate-errors"))
        {
            handler.SslOptions.RemoteCertificateValidationCallback = (_, _, _, _) => true;
        }
        return handler;
    }

    [GeneratedRegex("--host-resolver-rules=\"?([^\"]*)\"?")]
    private static partial Regex HostResolverRules();

    /// <summary>
    /// The target stops at whitespace, ':' or ',', and the port is optional, so several
    /// comma-separated MAP rules are each matched.
    /// </summary>
    [GeneratedRegex(@"MAP\s+(\S+)\s+([^\s:,]+)(?::(\d+))?")]
    private static partial Regex MapRule();

    public void Dispose() => _http.Dispose();

    /// <summary>
    /// These records are bound by ReadFromJsonAsync, which uses web defaults, so JSON property
    /// names match regardless of case.
    /// </summary>
    private sealed record SearchResult<T>(Paging Paging, List<T> Elements);

    private sealed record Paging(int Start, int Count, int Total);

    private sealed record PeopleElement(string? Name, string? Urn, string? Url, string? Summary, string? AvatarUrl, string? Location, string? Job, string? Insights);

    private sealed record CompanyElement(string? Name, string? Urn, string? Url, string? Summary, string? AvatarUrl, string? Description, string? Followers);
}
