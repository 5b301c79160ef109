/*
 * Builds Google queries limited to each site in Sites, optionally with region names for the chosen
 * countries, and runs them one by one. ExecuteCoreAsync first sets the proxy if one is configured.
 * It then gets the query map from GetKeywordsCore and awaits SearchAsync for each query text and
 * its SearchKey, in sequence.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.Stores;
using Microsoft.Extensions.DependencyInjection;


namespace Norvilio.OmniMarket.Google.Automation;

public abstract partial class GoogleCountrySiteSearchTask<TAccount, TDbContext> : GoogleBrowserTask<TAccount, TDbContext>
where TAccount : AutomaAccount
where TDbContext : AutomaDbContext<TAccount>
{
    public abstract IReadOnlyList<string> Sites { get; }

    public required IGoogleSearchOptions Options { get; set; }

    protected override async Task ExecuteCoreAsync()
    {
        // A ProxyId of 0 leaves Proxy unchanged; any other id is resolved through the proxy
        // provider from Services.
        if (Options.ProxyId != 0)
        {
            this.Proxy = Services.GetRequiredService<IAutomaProxyProvider>().GetProxy(Options.ProxyId);
        }

        var keywords = GetKeywordsCore();

        if (keywords.Count == 0)
        {
            return;
        }

        foreach (var item in keywords)
        {
            await SearchAsync(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Keys are the full query strings. TryAdd keeps the first SearchKey when different
    /// combinations produce the same text. Null keywords give an empty map, so nothing is searched.
    /// </summary>
    private Dictionary<string, SearchKey> GetKeywordsCore()
    {
        if (Options.SearchKeywords == null)
        {
            return [];
        }

        // Trimming before Distinct merges entries such as " shoes" and "shoes".
        var keywords = Options.SearchKeywords.Select(x => x.Trim()).Distinct();
        var kvs = new Dictionary<string, SearchKey>();

        if (Options.SearchCountryIds == null || Options.SearchCountryIds.Count == 0)
        {
            // 적용된 지역이 한곳도 없으면, 그냥 검색어만 돌린다.
            foreach (var keyword in keywords)
            {
                foreach (var site in Sites)
                {
                    var key = new SearchKey { Keyword = keyword };
                    kvs.TryAdd($"{keyword} site:{site}", key);
                }
            }
        }
        else
        {
            foreach (var countryId in Options.SearchCountryIds)
            {
                var region = new GeoRegion(countryId);

                var regionNames = region.GetRegionNames(Options.DeepSearchCountry);
                if (regionNames.Count == 0)
                {
                    // An empty region keeps the plain keyword query for a country with no region
                    // names.
                    regionNames = [string.Empty];
                }
                else
                {
                    // The leading space separates keyword and region, e.g. "shoes" + " Seoul" +
                    // site "example.com" gives "shoes Seoul site:example.com".
                    regionNames = [.. regionNames.Select(x => " " + x)];
                }

                foreach (var keyword in keywords)
                {
                    foreach (var countryName in regionNames)
                    {
                        // One SearchKey instance is shared by every site entry for this keyword
                        // and region.
                        var key = new SearchKey { Keyword = keyword, Region = countryName };
                        foreach (var site in Sites)
                        {
                            kvs.TryAdd($"{keyword}{countryName} site:{site}", key);
                        }
                    }
                }
            }
        }

        return kvs;
    }

    protected GoogleCountrySiteSearchTask()
    {
    }

    protected class SearchKey
    {
        public string Keyword;
        public string Region;
    }
}
