/*
 * Turns each IM task into a LinkedInTouchTask for the base AutomaImService to run. Each task is
 * bound to the browser found for that task's sender and carries the timing, receiver, group and
 * engagement settings from the shared parameters.
 */
using Norvilio.OmniMarket.Google.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.OmniMarket.Services;


namespace Norvilio.OmniMarket.LinkedIn.Services;


class LinkedInImService : AutomaImService<LinkedInAccount>
{
    private readonly LinkedInAutomaBrowserService browserService;

    public LinkedInImService(LinkedInAutomaBrowserService browserService, LinkedInAutomaTaskManager taskManager, LinkedInState state) : base(taskManager, state)
    {
        this.browserService = browserService;
    }

    /// <summary>
    /// Users copies the receivers into a new collection. FirstPostComment is set only when
    /// IsCommentPost is true and is null otherwise, whatever PostComment holds.
    /// </summary>
    protected override global::Norvilio.Automation.AutomaTask CreateTask(ImTaskOptions imTask, AutomaImParameters parameters)
    {
        return new LinkedInTouchTask(browserService.FindBrowser(imTask.Sender))
        {
            MinIntervalSeconds = parameters.MinIntervalSeconds,
            MaxIntervalSeconds = parameters.MaxIntervalSeconds,
            Users = [.. imTask.Receivers],
            Group = GroupId,
            Follow = parameters.Follow,
            Friend = parameters.Friend,
            FirstPostLike = parameters.PostLike,
            FirstPostComment = parameters.IsCommentPost ? parameters.PostComment : null
        };
    }
}
