/*
 * Hands a refresh task to the task manager for the browser of each given account, found by the
 * account's id; an empty account list does nothing.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

class StartRefreshCommand(params IReadOnlyList<LinkedInAccount> accounts)
{
    /// <summary>
    /// Set from the primary constructor's params argument.
    /// </summary>
    public IReadOnlyList<LinkedInAccount> Accounts { get; } = accounts;

    [ActionHandler]
    public static void Handle(StartRefreshCommand action, LinkedInAutomaBrowserService browserService, LinkedInAutomaTaskManager taskManager)
    {
        foreach (var account in action.Accounts)
        {
            var browser = browserService.FindBrowser(account.Id);
            taskManager.Execute(new LinkedInRefreshTask(browser));
        }
    }
}
