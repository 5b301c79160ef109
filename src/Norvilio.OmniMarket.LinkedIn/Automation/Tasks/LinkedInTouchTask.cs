/*
 * Visits each receiver's page in turn and, as the flags ask, follows, connects, and likes or
 * comments on the first post, recording one message per receiver. ExecuteAsync checks the login
 * first. For each receiver, TouchAsync runs and any failure other than cancellation becomes the
 * message's error. The receiver's status is then written to the database, the message is saved,
 * and a random pause follows before the next receiver. PressAsync clicks a toggle only when it is
 * not already pressed, then polls until it is.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Automation;

namespace Norvilio.OmniMarket.LinkedIn.Automation.Tasks;

/// <summary>
/// 触达：依次打开接收者的会员或公司主页，关注、加好友、给第一条动态点赞与评论，记录每个接收者的结果。
/// </summary>
internal partial class LinkedInTouchTask(AutomaBrowser browser) : LinkedInAutomaBrowserTask(browser)
{
    /// <summary>
    /// Also serves in TouchAsync as the check that the page loaded.
    /// </summary>
    private const string FollowButton = "main button.follow";
    private const string ConnectButton = "main button.connect";
    private const string FirstPost = "main div.feed-shared-update-v2";

    public override string Name => "触达";

    public override string AssociatedType => "TouchMessage";

    public int MinIntervalSeconds { get; set; }

    public int MaxIntervalSeconds { get; set; }

    [TaskArgument("接收者", true)]
    public required IReadOnlyList<AutomaImReceiver> Users { get; set; }

    /// <summary>
    /// 本次触达的分组。
    /// </summary>
    public string? Group { get; set; }

    public bool Follow { get; set; }

    public bool Friend { get; set; }

    public bool FirstPostLike { get; set; }

    public string? FirstPostComment { get; set; }

    protected override async Task ExecuteAsync()
    {
        await EnsureLoggedInAsync();
        for (var i = 0; i < Users.Count; i++)
        {
            var receiver = Users[i];
            // The receiver's Id is used as the page URL in TouchAsync.
            var message = new AutomaImMessage { AccountId = Account.Id, To = receiver.Id, GroupId = Group };
            try
            {
                await TouchAsync(receiver.Id, message);
                message.IsSuccess = true;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                message.Error = ex.Message;
            }
            // Stamped after the attempt; UpdateReceiverAsync reuses this value as the receiver's
            // WhenUpdated.
            message.WhenCreated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            await UpdateReceiverAsync(receiver, message);
            await SaveAndPushDataAsync([message]);
            // No pause after the last receiver.
            if (i < Users.Count - 1)
            {
                // The upper bound of Random.Next is exclusive, hence the +1. Example: Min 5 and
                // Max 3 give Next(5, 6), always 5 s; Min -2 and Max 10 give 0 to 10 s inclusive.
                var min = Math.Max(0, MinIntervalSeconds);
                await Task.Delay(TimeSpan.FromSeconds(Random.Shared.Next(min, Math.Max(min, MaxIntervalSeconds) + 1)), Cancellation);
            }
        }
    }

    private async Task TouchAsync(string url, AutomaImMessage message)
    {
        await Simulator.GotoAsync(url, Cancellation);
        // A missing follow button fails the receiver even when Follow is false.
        if (!await Simulator.IsVisibleAsync(FollowButton))
        {
            throw new Exception("主页不存在或无法访问");
        }
        if (Follow)
        {
            await PressAsync(FollowButton);
            message.Follow = true;
        }
        // A missing connect button is not an error, and no message flag records the connection.
        if (Friend && await Simulator.IsVisibleAsync(ConnectButton))
        {
            await PressAsync(ConnectButton);
        }
        if (FirstPostLike || !string.IsNullOrWhiteSpace(FirstPostComment))
        {
            // If there is no post, this throws after any follow or connect has already happened,
            // so the message can have Follow set while IsSuccess stays false.
            if (!await Simulator.IsVisibleAsync(FirstPost))
            {
                throw new Exception("没有动态");
            }
            if (FirstPostLike)
            {
                await PressAsync($"{FirstPost} button.react-button__trigger");
                message.PostLike = true;
            }
            if (!string.IsNullOrWhiteSpace(FirstPostComment))
            {
                await Simulator.SimulateClickAsync($"{FirstPost} button.comment-button", Cancellation);
                // Waits for the comment editor to appear before typing into it.
                await Simulator.WaitForSelectorAsync($"{FirstPost} .comments-comment-box div.ql-editor", Cancellation);
                await Simulator.SimulateInsertTextAsync($"{FirstPost} .comments-comment-box div.ql-editor", FirstPostComment, Cancellation);
                await Simulator.SimulateClickAsync($"{FirstPost} .comments-comment-box__submit-button", Cancellation);
                await Simulator.WaitForSelectorAsync($"{FirstPost} article.comments-comment-item", Cancellation);
                message.PostComment = FirstPostComment;
            }
        }
    }

    /// <summary>
    /// 点击第一个匹配的开关按钮，已按下时不点。
    /// </summary>
    private async Task PressAsync(string selector)
    {
        // The selector is JSON-serialized so it becomes a quoted, escaped JavaScript string
        // literal.
        var script = $"document.querySelector({System.Text.Json.JsonSerializer.Serialize(selector)})?.getAttribute('aria-pressed') === 'true'";
        if (await Simulator.EvaluateAsync<bool>(script)) return;
        await Simulator.SimulateClickAsync(selector, Cancellation);
        // Polls at most 50 times at 200 ms, about 10 s, and returns without error if the toggle
        // never reads pressed.
        for (var i = 0; i < 50 && !await Simulator.EvaluateAsync<bool>(script); i++)
        {
            await Task.Delay(200, Cancellation);
        }
    }

    private async Task UpdateReceiverAsync(AutomaImReceiver receiver, AutomaImMessage message)
    {
        receiver.Status = message.IsSuccess ? AutomaImReceiveStatus.Completed : AutomaImReceiveStatus.Failed;
        receiver.Error = message.Error;
        receiver.WhenUpdated = message.WhenCreated;
        // A short-lived context per receiver; Update marks the detached entity as modified so
        // SaveChangesAsync writes it.
        await using (var db = await Services.GetRequiredService<IDbContextFactory<LinkedInDbContext>>().CreateDbContextAsync(Cancellation))
        {
            db.ImReceivers.Update(receiver);
            await db.SaveChangesAsync(Cancellation);
        }
        Services.GetRequiredService<LinkedInState>().AcceptChanges();
    }
}
