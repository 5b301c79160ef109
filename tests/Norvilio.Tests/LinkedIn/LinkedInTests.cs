/*
 * The tests share one LinkedInFixture and the Lantern host collection. Most of them make a fresh
 * signed-in account, so each works on its own account. A job is driven by dispatching a command or
 * by running a task through LinkedInAutomaTaskManager, and the result is then read from
 * LinkedInState, the Sites store or a new LinkedInDbContext. The outreach tests share the state's
 * receiver list, so each clears it first and removes its senders at the end.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.OmniMarket;
using Norvilio.Automation;
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.LinkedIn;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.OmniMarket.LinkedIn.Services;
using Norvilio.OmniMarket.Services;
using Norvilio.Tests.Host;
using Norvilio.Tests.Shell;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.Tests.LinkedIn;

/// <summary>
/// The LinkedIn jobs through the module's commands, tasks and services, against the stand-in LinkedIn and Google.
/// </summary>
[Collection(LanternCollection.Name)]
public class LinkedInTests(LanternHostFixture host, LinkedInFixture fixture) : IClassFixture<LinkedInFixture>, IAsyncLifetime
{
    /// <summary>
    /// xUnit calls this before every test. EnsureStartedAsync starts the program and signs in a
    /// cloud user only on the first call, and returns at once after that.
    /// </summary>
    public Task InitializeAsync() => fixture.EnsureStartedAsync(host.App);

    public Task DisposeAsync() => Task.CompletedTask;

    private LinkedInState State => fixture.Get<LinkedInState>();

    private Task Dispatch(object action) => fixture.Get<IActionDispatcher>().Dispatch(action);

    /// <summary>
    /// Writes a solid-colour image of the given size to a new file under the temp folder and
    /// returns its path, for use as a cover or attachment.
    /// </summary>
    private static string Png(int width, int height)
    {
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png");
        using var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgb24>(width, height, new(200, 120, 40));
        SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, path);
        return path;
    }

    [Fact]
    public async Task Import_skips_a_known_user_and_login_signs_in_through_Google()
    {
        var account = await fixture.SignedInAccountAsync();
        // The same user name is imported again with another password. The assertions below expect
        // the original to stay the only account with that name, still Normal.
        await Dispatch(new AccountImportCommand { GroupId = 0, ProxyId = 0, Accounts = [new() { UserName = account.UserName!, Password = "x", RecoveryEmail = "" }] });

        Assert.Single(State.Accounts, x => x.UserName == account.UserName);
        Assert.Equal(AutomaAccountStatus.Normal, account.Status);
        // Member finds the Sites member by e-mail with Single, so this passing shows that signing
        // in through Google left exactly one member for the address.
        Assert.Equal(account.UserName, fixture.Member(account).Email);
    }

    [Fact]
    public async Task New_window_creates_the_account_and_opens_its_browser()
    {
        await Dispatch(new AccountCreateCommand { Alias = "手动" });

        var account = State.Accounts.Single(x => x.Alias == "手动");
        // The account is asserted Running right after the dispatch returns, so the command must
        // start the browser before it completes. The browser is closed so that it does not stay
        // open for later tests.
        Assert.Equal(AutomaBrowserStatus.Running, account.BrowserStatus);
        await fixture.Browser(account).CloseAsync();
    }

    [Fact]
    public async Task Cookie_import_makes_an_account_whose_browser_is_signed_in_and_refresh_reads_its_profile()
    {
        var source = await fixture.SignedInAccountAsync();
        var header = fixture.Browser(source).GetCookieString();

        await Dispatch(new AccountImportCookieCommand { Alias = "ck", Cookies = AccountImportCookieCommand.ParseCookies(header) });
        var account = State.Accounts.Single(x => x.Alias == "ck");
        await fixture.RunAsync(new LinkedInRefreshTask(fixture.Browser(account)));

        // The new account carries the source's session, so the refresh reads the source member's
        // name. The avatar URL is a file URI whose local path must exist.
        Assert.Equal(fixture.Member(source).Name, account.NickName);
        Assert.True(File.Exists(new Uri(account.GetAvatarUrl()).LocalPath));
    }

    [Fact]
    public async Task Edit_saves_the_account()
    {
        var account = await fixture.SignedInAccountAsync();
        await Dispatch(new AccountUpdateCommand { Id = account.Id, Alias = "改名", Language = "zh-CN", GroupId = 0, ProxyId = 0 });

        // A new context reads what was written to the database, not the in-memory state.
        await using var db = await fixture.Get<IDbContextFactory<LinkedInDbContext>>().CreateDbContextAsync();
        Assert.Equal("改名", (await db.Accounts.SingleAsync(x => x.Id == account.Id)).Alias);
    }

    [Fact]
    public async Task Set_avatar_uploads_a_random_avatar_and_the_cover()
    {
        var account = await fixture.SignedInAccountAsync();
        // With RandomAvatar set, AvatarPath is left null and the photo comes from the cloud
        // service. That service needs the cloud user the fixture signed in on its first start.
        await fixture.RunAsync(new LinkedInSetAvatarTask(fixture.Browser(account)) { RandomAvatar = true, AvatarPath = null!, CoverPath = Png(800, 200) });

        Assert.NotNull(fixture.Member(account).Photo);
        Assert.NotNull(fixture.Member(account).Cover);
    }

    [Fact]
    public async Task Set_avatar_with_an_empty_avatar_path_sets_only_the_cover()
    {
        var account = await fixture.SignedInAccountAsync();
        // With RandomAvatar off and an empty AvatarPath, the task must skip the photo and still
        // upload the cover.
        await fixture.RunAsync(new LinkedInSetAvatarTask(fixture.Browser(account)) { RandomAvatar = false, AvatarPath = "", CoverPath = Png(800, 200) });

        Assert.Null(fixture.Member(account).Photo);
        Assert.NotNull(fixture.Member(account).Cover);
    }

    [Fact]
    public async Task Post_publishes_the_text_with_its_attachments()
    {
        var account = await fixture.SignedInAccountAsync();
        await fixture.RunAsync(new LinkedInPostTask(fixture.Browser(account)) { Text = "你好，领英", Attachments = [Png(300, 200), Png(200, 300)] });

        // Posts on the Sites store are attributed as "in:" plus the member's slug.
        var post = fixture.Sites.D.Posts.Single(x => x.Author == "in:" + fixture.Member(account).Slug);
        Assert.Equal("你好，领英", post.Text);
        Assert.Equal(2, post.Images.Count);
    }

    [Fact]
    public async Task Matrix_setting_is_kept_for_the_next_run()
    {
        // The value is set on the first run, then a second run is started over the same folder.
        // Reading 2 there shows the setting was stored, not only held in memory.
        await fixture.Get<LinkedInAutomaTaskManager>().SetMaxDegreeOfParallelismAsync(2);

        var next = await fixture.StartAsync(host.App);
        Assert.Equal(2, next.GetRequiredService<LinkedInAutomaTaskManager>().GetMaxDegreeOfParallelism());
    }

    [Fact]
    public async Task Outreach_splits_the_receivers_among_the_senders_and_records_each_touch()
    {
        var (a, b) = (await fixture.SignedInAccountAsync(), await fixture.SignedInAccountAsync());
        using var scope = fixture.Services.CreateScope();
        var view = scope.ServiceProvider.GetRequiredService<AutomaImViewService<LinkedInAccount>>();
        // Receivers left by earlier tests in the shared state are removed, so the statuses below
        // are only this test's.
        await view.RemoveReceiversAsync([.. State.ImReceivers.Select(x => x.Id)]);
        await view.AddSendersAsync([a, b]);
        // The member "nobody-here" does not exist, so that receiver is expected to fail. The
        // company link is followed as a company.
        string[] receivers = ["https://www.linkedin.com/in/anna-schmidt", "https://www.linkedin.com/in/nobody-here", "https://www.linkedin.com/company/northwind-analytics"];
        await view.AddReceiversAsync(receivers);

        var im = fixture.Get<LinkedInImService>();
        // MaxFailedCount is 0, yet the run goes on after the failure (the third receiver still
        // completes).
        im.Start(new AutomaImParameters { MaxSentCount = 2, MaxFailedCount = 0, Follow = true, MinIntervalSeconds = 0, MaxIntervalSeconds = 0 });
        await WaitUntilAsync(() => !State.IsMessagingRunning);

        // The trace is: a handles anna-schmidt (Completed) and nobody-here (Failed), and b handles
        // northwind-analytics (Completed). This matches the following and message checks below.
        Assert.Equal([AutomaImReceiveStatus.Completed, AutomaImReceiveStatus.Failed, AutomaImReceiveStatus.Completed],
            receivers.Select(x => State.ImReceivers.Single(y => y.Id == x).Status));
        Assert.Contains("in:anna-schmidt", fixture.Member(a).Following);
        Assert.Contains("company:northwind-analytics", fixture.Member(b).Following);
        await using var db = await fixture.Get<IDbContextFactory<LinkedInDbContext>>().CreateDbContextAsync();
        var messages = await db.ImMessages.Where(x => x.GroupId == im.GroupId).ToListAsync();
        // Order() sorts the ids, then the stable OrderBy puts a's ids first. For example, [b, a,
        // a] becomes [a, a, b], so the check holds whichever order the rows come back in. The
        // failed touch is recorded too, which gives three messages.
        Assert.Equal([a.Id, a.Id, b.Id], messages.Select(x => x.AccountId).Order().ToArray().OrderBy(x => x == a.Id ? 0 : 1));
        await view.RemoveSendersAsync([a.Id, b.Id]);
    }

    [Fact]
    public async Task Outreach_stops_at_the_failure_limit()
    {
        var sender = await fixture.SignedInAccountAsync();
        using var scope = fixture.Services.CreateScope();
        var view = scope.ServiceProvider.GetRequiredService<AutomaImViewService<LinkedInAccount>>();
        await view.RemoveReceiversAsync([.. State.ImReceivers.Select(x => x.Id)]);
        await view.AddSendersAsync([sender]);
        await view.AddReceiversAsync(["https://www.linkedin.com/in/nobody-here", "https://www.linkedin.com/in/anna-schmidt"]);

        // MaxFailedCount is 1, so the run ends after the first receiver fails. The second receiver
        // is never reached and stays Pending.
        fixture.Get<LinkedInImService>().Start(new AutomaImParameters { MaxSentCount = 5, MaxFailedCount = 1, Follow = true, MinIntervalSeconds = 30, MaxIntervalSeconds = 30 });
        await WaitUntilAsync(() => !State.IsMessagingRunning);

        Assert.Equal([AutomaImReceiveStatus.Failed, AutomaImReceiveStatus.Pending], State.ImReceivers.Select(x => x.Status));
        await view.RemoveSendersAsync([sender.Id]);
    }

    [Fact]
    public async Task People_and_company_collection_store_the_filtered_search_results()
    {
        var account = await fixture.SignedInAccountAsync();
        // Both tasks read search links that carry a geo filter as a percent-encoded JSON array,
        // with no wait between pages.
        await fixture.RunAsync(new LinkedInCollectPeopleTask
        {
            AccountId = account.Id,
            IntervalSeconds = 0,
            Urls = ["https://www.linkedin.com/search/results/people/?geoUrn=%5B%222921044%22%5D&origin=FACETED_SEARCH"],
        });
        await fixture.RunAsync(new LinkedInCollectCompanyTask
        {
            AccountId = account.Id,
            IntervalSeconds = 0,
            Urls = ["https://www.linkedin.com/search/results/companies/?companyHqGeo=%5B%222921044%22%5D"],
        });

        await using var db = await fixture.Get<IDbContextFactory<LinkedInDbContext>>().CreateDbContextAsync();
        var people = await db.SearchPeoples.ToListAsync();
        // The stored rows must equal the Sites members and companies with that geo value, one for
        // one in count.
        Assert.Equal(fixture.Sites.D.Members.Count(x => x.Geo == 2921044), people.Count);
        Assert.All(people, x => Assert.EndsWith("Germany", x.Location));
        Assert.Equal(fixture.Sites.D.Companies.Count(x => x.HqGeo == 2921044), await db.SearchCompanies.CountAsync());
    }

    [Fact]
    public async Task Google_people_search_waits_its_turn_is_cancelled_or_fills_the_grid()
    {
        var manager = fixture.Get<LinkedInAutomaTaskManager>();
        // Builds a Google people search for one keyword, restricted to the country id 2921044,
        // with no interval.
        LinkedInSearchGooglePeopleTask Search(string keyword) => new() { Options = new GoogleSearchOptions { SearchKeywords = [keyword], SearchCountryIds = [2921044], IntervalSeconds = 0 } };
        var (first, second) = (Search("Engineer"), Search("Designer"));

        // Both tasks are started without awaiting. The second is expected to be Waiting while the
        // first runs, and after the first is cancelled the second is expected to run to
        // completion.
        var running = manager.Execute(first);
        var waiting = manager.Execute(second);
        await WaitUntilAsync(() => first.Status == AutomaTaskStatus.Running);
        Assert.Equal(AutomaTaskStatus.Waiting, second.Status);
        manager.Cancel(first);
        await Task.WhenAll(running, waiting);

        Assert.Equal(AutomaTaskStatus.Canceled, first.Status);
        Assert.Equal(AutomaTaskStatus.Completed, second.Status);
        await using var db = await fixture.Get<IDbContextFactory<LinkedInDbContext>>().CreateDbContextAsync();
        // Both spellings are matched, so the check holds whether the keyword is stored lowercased
        // or as given.
        var found = await db.SearchGooglePeoples.Where(x => x.Keyword == "designer" || x.Keyword == "Designer").ToListAsync();
        Assert.NotEmpty(found);
        Assert.All(found, x => Assert.Contains(x.Member!, fixture.Sites.D.Members.Select(m => m.Name)));
        Assert.All(found, x => Assert.EndsWith("Germany", x.Region));
    }

    /// <summary>
    /// Polls every 100 ms, up to 600 times (about 60 seconds), then asserts once more so that a
    /// timeout fails the test.
    /// </summary>
    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        for (var i = 0; i < 600 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }
}
