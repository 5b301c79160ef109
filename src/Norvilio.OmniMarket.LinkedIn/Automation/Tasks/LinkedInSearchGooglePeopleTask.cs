/*
 * Turns Google results limited to linkedin.com/in into member records. The base class runs the
 * searches and hands each result batch to HandleResultAsync. That method skips links this task
 * instance has already seen and derives region, job and member name from tags and title. It saves
 * each record on its own and pauses between records.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.LinkedIn.Services;
using Lantern;
using Lantern.AsService;
using System.Text.Json;
namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

internal partial class LinkedInSearchGooglePeopleTask : GoogleCountrySiteSearchTask<LinkedInAccount, LinkedInDbContext>
{
    public override string Name => "全网主页采集";

    protected override string PoolKey => "linkedin";

    public override string AssociatedType => "SearchGooglePeople";

    public override IReadOnlyList<string> Sites { get; } = ["linkedin.com/in"];

    /// <summary>
    /// Links seen by this instance, across all batches; Contains scans the list linearly.
    /// </summary>
    private readonly List<string> _collected = [];

    protected override async Task HandleResultAsync(List<GoogleSearchItem> items)
    {
        foreach (var item in items)
        {
            // Results without a link or with a repeated link are dropped and do not cause a pause.
            if (item.Link == null || _collected.Contains(item.Link)) continue;
            _collected.Add(item.Link);

            // The search key travels in UserState and supplies the keyword the result came from.
            var searchKey = (SearchKey)item.UserState;
            var people = new LinkedInDataSearchGooglePeople
            {
                Keyword = searchKey.Keyword,
                Link = item.Link,
                Summary = item.Summary,
                Title = item.Title,
                WhenCreated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };

            if (item.Tags != null)
            {
                // The first tag is taken as region and the second as job; further tags are
                // ignored.
                if (item.Tags.Length >= 1) people.Region = item.Tags[0]?.Trim();
                if (item.Tags.Length >= 2) people.Job = item.Tags[1]?.Trim();
            }

            if (!string.IsNullOrEmpty(item.Title))
            {
                // The member name is the text before the first hyphen, for example "A B - Engineer
                // - Acme" gives "A B"; a title without a hyphen leaves Member unset.
                var index = item.Title.IndexOf('-');
                if (index >= 0)
                {
                    people.Member = item.Title[..index].Trim();
                }
            }

            await SaveAndPushDataAsync([people]);

            // The pause happens per saved record, not per batch.
            if (IntervalSeconds > 0) await Task.Delay(IntervalSeconds * 1000, Cancellation);
        }
    }
}
