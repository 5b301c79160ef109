/*
 * Collects companies through the API, using the cookies of an account's browser. Each search URL's
 * query string is turned into SearchCompanyOptions, and results are streamed batch by batch. Each
 * batch is stamped with a single creation time and saved, with an optional pause after it.
 */
using Norvilio.OmniMarket.LinkedIn.Services;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Norvilio.Automation;

namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

/// <summary>
/// 极简搜索 Company 任务（仅 API）
/// </summary>
internal class LinkedInCollectCompanyTask : LinkedInAutomaTask
{
    public override string AssociatedType => "SearchCompany";
    public override string Name => "采集公司";

    public required string AccountId { get; set; }
    public required int IntervalSeconds { get; set; }
    public required IReadOnlyList<string> Urls { get; set; }

    protected override async Task ExecuteAsync()
    {
        // Throws before any request when the account has no cookies.
        var cookies = GetCookies(AccountId);
        // One API service serves every URL and is disposed when the method ends.
        using var api = new LinkedInApiService(cookies);
        foreach (var url in Urls)
        {
            // Cancellation is checked between URLs, and the token is also passed to the
            // enumeration and the delay.
            this.Cancellation.ThrowIfCancellationRequested();
            SearchCompanyOptions options = ParseOptions(url);
            await foreach (var items in api.SearcCompanyAsync(options,
                Cancellation))
            {
                // Every item in a batch shares one timestamp.
                long createTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                foreach (var item in items)
                {
                    item.WhenCreated = createTime;
                }
                await SaveAndPushDataAsync(items);
                // Zero or a negative value means no pause. A value of 5 waits 5000 ms after each
                // batch, including the last one.
                if (IntervalSeconds > 0)
                {
                    await Task.Delay(IntervalSeconds * 1000, Cancellation);
                }
            }
        }

    }

    /// <summary>
    /// Each filter is read from the query, passed through Uri.UnescapeDataString and deserialized
    /// as a JSON string array. For example, the unescaped text ["B","C"] sets CompanySize to B and
    /// C. A key that is missing or blank leaves its field null, and a value that is not valid JSON
    /// throws JsonException.
    /// </summary>
    private static SearchCompanyOptions ParseOptions(string url)
    {
        var options = new SearchCompanyOptions();
        var dict = WebUtils.ParseQueryString(url);

        if (dict.TryGetValue("keywords", out var keywords) && !string.IsNullOrWhiteSpace(keywords))
        {
            options.Keyword = Uri.UnescapeDataString(keywords);
        }
        if (dict.TryGetValue("companyHqGeo", out var geos) && !string.IsNullOrWhiteSpace(geos))
        {
            options.GeoUrns = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(geos));
        }
        if (dict.TryGetValue("companySize", out var sizes) && !string.IsNullOrWhiteSpace(sizes))
        {
            options.CompanySize = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(sizes));

        }
        if (dict.TryGetValue("industryCompanyVertical", out var industries) && !string.IsNullOrWhiteSpace(industries))
        {
            options.Industries = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(industries));

        }
        if (dict.TryGetValue("hasJobs", out var hasJobs) && !string.IsNullOrWhiteSpace(hasJobs))
        {
            options.HasJobs = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(hasJobs));

        }

        return options;
    }
}
