using Lantern.AsService;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Stores;

namespace Norvilio.OmniMarket.Google.Automation;

/// <summary>
/// 在浏览器池的浏览器中做 Google 搜索：逐页读取结果（标题、链接、摘要、标签）交给 <see cref="HandleResultAsync"/>。
/// </summary>
public abstract class GoogleBrowserTask<TAccount, TDbContext> : AutomaTask<TAccount, TDbContext>
    where TAccount : AutomaAccount
    where TDbContext : AutomaDbContext<TAccount>
{
    private const string ResultsScript = """
        ({
            items: Array.from(document.querySelectorAll('#rso > div.g')).map(x => ({
                title: x.querySelector('a[href] h3')?.textContent,
                link: x.querySelector('a[href]:has(h3)')?.href,
                summary: x.querySelector('div.VwiC3b')?.textContent,
                tags: x.querySelector('div.LEwnzc')?.textContent?.split(' · ')
            })),
            next: document.querySelector('a#pnnext')?.href
        })
        """;

    private BrowserSimulator? _browser;

    /// <summary>
    /// 浏览器池的键。
    /// </summary>
    protected abstract string PoolKey { get; }

    /// <summary>
    /// 翻页的间隔（秒）。
    /// </summary>
    public int IntervalSeconds { get; set; }

    protected abstract Task ExecuteCoreAsync();

    protected abstract Task HandleResultAsync(List<GoogleSearchItem> items);

    protected override async Task ExecuteAsync()
    {
        try
        {
            await ExecuteCoreAsync();
        }
        finally
        {
            _browser?.Window.Close();
            _browser = null;
        }
    }

    /// <summary>
    /// 搜索并翻页直到没有结果；每个结果带上 <paramref name="userState"/>。
    /// </summary>
    protected async Task SearchAsync(string query, object? userState)
    {
        var browser = await GetBrowserAsync();
        string? url = "https://www.google.com/search?q=" + Uri.EscapeDataString(query);
        while (url != null)
        {
            Cancellation.ThrowIfCancellationRequested();
            await browser.GotoAsync(url, Cancellation);
            var current = await browser.UrlAsync();
            if (current.StartsWith("https://consent.google.com/"))
            {
                await browser.ClickAsync("form button[jsname=b3VHJd]", Cancellation);
                await browser.WaitForSourceAsync("https://www.google.com/search**", TimeSpan.FromSeconds(15), Cancellation);
            }
            else if (current.Contains("/sorry/"))
            {
                throw new Exception("Google 要求人机验证");
            }
            var page = await browser.EvaluateAsync<ResultPage>(ResultsScript);
            var items = page.Items.Where(x => !string.IsNullOrEmpty(x.Link))
                .Select(x => new GoogleSearchItem { UserState = userState, Title = x.Title?.Trim(), Link = x.Link, Summary = x.Summary?.Trim(), Tags = x.Tags })
                .ToList();
            if (items.Count == 0) break;
            await HandleResultAsync(items);
            url = page.Next;
            if (url != null && IntervalSeconds > 0)
            {
                await Task.Delay(IntervalSeconds * 1000, Cancellation);
            }
        }
    }

    private async Task<BrowserSimulator> GetBrowserAsync()
    {
        if (_browser != null) return _browser;
        _browser = await Services.GetRequiredKeyedService<IBrowserSimulatorPool>(PoolKey).RentAsync(options => options.Proxy = Proxy?.Address, Cancellation);
        if (Services.GetRequiredService<NorvilioUIOptions>().Debug)
        {
            _browser.Window.Show();
        }
        return _browser;
    }

    private sealed class ResultPage
    {
        public List<ResultItem> Items { get; set; } = [];

        public string? Next { get; set; }
    }

    private sealed class ResultItem
    {
        public string? Title { get; set; }

        public string? Link { get; set; }

        public string? Summary { get; set; }

        public string[]? Tags { get; set; }
    }
}
