/*
 * For each given account, finds its browser by id and hands a new login task to the task manager;
 * Handle is synchronous and awaits nothing.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

/// <summary>
/// The params parameter lets callers pass accounts one by one or as a list.
/// </summary>
class StartLoginCommand(params IReadOnlyList<LinkedInAccount> accounts)
{
    public IReadOnlyList<LinkedInAccount> Accounts { get; } = accounts;

    [ActionHandler]
    public static void Handle(StartLoginCommand action, LinkedInAutomaBrowserService browserService, LinkedInAutomaTaskManager taskManager)
    {
        foreach (var account in action.Accounts)
        {
            var browser = browserService.FindBrowser(account.Id);
            taskManager.Execute(new LinkedInLoginTask(browser));
        }
    }
}
