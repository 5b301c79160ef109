/*
 * Collects member search results for one account. Each configured search URL has its query string
 * turned into search options. One LinkedIn API service, built from the account's cookies, then
 * streams result batches for those options. Each batch gets a single creation time and is saved
 * and pushed before the next batch is read. Cancellation is checked before each URL and is also
 * honoured during the pause between batches.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Services;
using System.Text.Json;

namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

internal partial class LinkedInCollectPeopleTask : LinkedInAutomaTask
{
    public override string AssociatedType => "SearchPeople";

    public override string Name => "采集会员";

    [TaskArgument("账户Id", true)]
    public required string AccountId { get; set; }

    [TaskArgument("采集间隔(秒)", true)]
    public required int IntervalSeconds { get; set; }

    [TaskArgument("主页链接", true)]
    public required IReadOnlyList<string> Urls { get; set; }

    protected override async Task ExecuteAsync()
    {
        // The cookies are read once, and the single service built from them is reused for every
        // URL until the method ends.
        var cookies = GetCookies(AccountId);
        using var api = new LinkedInApiService(cookies);
        foreach (var url in Urls)
        {
            // This check only runs between URLs; inside one URL, the streamed search and the delay
            // receive the token themselves.
            Cancellation.ThrowIfCancellationRequested();
            var options = ParseOptions(url);
            var data = api.SearchPeopleAsync(options, Cancellation);
            await foreach (var items in data)
            {
                // Every item in one batch shares this Unix millisecond timestamp, so records from
                // the same batch cannot be ordered by it.
                var tsnow = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                foreach (var item in items) item.WhenCreated = tsnow;
                await SaveAndPushDataAsync(items);
                // The pause also follows the last batch of the last URL; for example, 3 gives a
                // 3000 ms wait, and zero or a negative value skips the pause.
                if (IntervalSeconds > 0) await Task.Delay(IntervalSeconds * 1000, Cancellation);
            }
        }
    }

    /// <summary>
    /// Only recognised query keys are mapped, and missing or blank keys leave the option at its
    /// default. Text keys are unescaped and used as-is. List keys must unescape to a JSON string
    /// array, for example geoUrn=%5B%22101%22%5D becomes ["101"]. Malformed JSON makes the
    /// deserializer throw, which ends the whole task.
    /// </summary>
    private static SearchPeopleOptions ParseOptions(string url)
    {
        var options = new SearchPeopleOptions();
        var querys = WebUtils.ParseQueryString(url);
        if (querys.TryGetValue("keywords", out var keywords) && !string.IsNullOrWhiteSpace(keywords)) options.Keyword = Uri.UnescapeDataString(keywords);
        if (querys.TryGetValue("company", out var company) && !string.IsNullOrWhiteSpace(company)) options.Company = Uri.UnescapeDataString(company);
        if (querys.TryGetValue("titleFreeText", out var title) && !string.IsNullOrWhiteSpace(title)) options.Title = Uri.UnescapeDataString(title);
        if (querys.TryGetValue("currentCompany", out var ccs) && !string.IsNullOrWhiteSpace(ccs)) options.CurrentCompanies = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(ccs));
        if (querys.TryGetValue("geoUrn", out var geos) && !string.IsNullOrWhiteSpace(geos)) options.GeoUrns = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(geos));
        if (querys.TryGetValue("industry", out var industrys) && !string.IsNullOrWhiteSpace(industrys)) options.Industries = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(industrys));
        if (querys.TryGetValue("profileLanguage", out var languages) && !string.IsNullOrWhiteSpace(languages)) options.ProfileLanguages = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(languages));
        if (querys.TryGetValue("pastCompany", out var pastCompanies) && !string.IsNullOrWhiteSpace(pastCompanies)) options.PastCompanies = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(pastCompanies));
        if (querys.TryGetValue("serviceCategory", out var serviceCategories) && !string.IsNullOrWhiteSpace(serviceCategories)) options.ServiceCategories = JsonSerializer.Deserialize<string[]>(Uri.UnescapeDataString(serviceCategories));
        return options;
    }
}
