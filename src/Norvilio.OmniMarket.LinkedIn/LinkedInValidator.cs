/*
 * Profile links are matched by a regex and rebuilt in one canonical form. Search links must start
 * with a fixed prefix, and company searches must carry list filters that decode to JSON string
 * arrays.
 */
namespace Norvilio.OmniMarket.LinkedIn;

using System.Text.Json;
using System.Text.RegularExpressions;
using Norvilio.Automation;

/// <summary>
/// 校验用户输入的领英链接，返回规范化的链接，不合格时返回 null。
/// </summary>
static partial class LinkedInValidator
{
    private const string PeopleSearchUrl = "https://www.linkedin.com/search/results/people";
    private const string CompanySearchUrl = "https://www.linkedin.com/search/results/companies";

    /// <summary>
    /// 会员主页 https://www.linkedin.com/in/[username] 或公司主页 https://www.linkedin.com/company/[companyname]。
    /// </summary>
    public static string? ValidateProfileUrl(string url)
    {
        var match = ProfileUrl().Match(url.Trim());
        return match.Success ? $"https://www.linkedin.com/{match.Groups[1].Value.ToLowerInvariant()}/{match.Groups[2].Value}" : null;
    }

    public static string? ValidatePeopleSearchUrl(string url) => ValidateSearchUrl(url, PeopleSearchUrl, []);

    /// <summary>
    /// 公司搜索链接；列表参数须是 JSON 字符串数组。
    /// </summary>
    public static string? ValidateCompanySearchUrl(string url)
        => ValidateSearchUrl(url, CompanySearchUrl, ["companyHqGeo", "companySize", "industryCompanyVertical", "hasJobs"]);

    private static string? ValidateSearchUrl(string url, string prefix, string[] listParameters)
    {
        url = url.Trim();
        // After the prefix only the end, '/' or '?' may follow, so ".../peoplex" is rejected.
        if (!url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || url.Length > prefix.Length && url[prefix.Length] is not ('/' or '?'))
        {
            return null;
        }
        var query = WebUtils.ParseQueryString(url);
        foreach (var name in listParameters)
        {
            // Missing or blank list parameters pass. Present ones are URL-decoded first, so
            // "%5B%22B%22%5D" becomes ["B"] and passes.
            if (query.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value) && !IsStringArray(Uri.UnescapeDataString(value)))
            {
                return null;
            }
        }
        // Returns the trimmed input unchanged.
        return url;
    }

    private static bool IsStringArray(string json)
    {
        try
        {
            // The JSON text "null" deserializes to null and so counts as not an array.
            return JsonSerializer.Deserialize<string[]>(json) != null;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// The scheme and a two- or three-letter subdomain such as "www" are optional; the name runs up
    /// to '/', '?', '#' or whitespace.
    /// </summary>
    [GeneratedRegex(@"^(?:https?://)?(?:[a-z]{2,3}\.)?linkedin\.com/(in|company)/([^/?#\s]+)/?(?:[?#].*)?$", RegexOptions.IgnoreCase)]
    private static partial Regex ProfileUrl();
}
