/*
 * Starts a post on each given account: its browser is found by id, and a post task carrying the
 * command's text and attachment list is handed to the task manager.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

class StartPostCommand(params IReadOnlyList<LinkedInAccount> accounts)
{
    public IReadOnlyList<LinkedInAccount> Accounts { get; } = accounts;
    
    /// <summary>
    /// Required, so a command cannot be built without text and attachments, though an empty
    /// attachment list is still accepted here.
    /// </summary>
    public required string Text { get; set; }

    public required IReadOnlyList<string> Attachments { get; set; }

    [ActionHandler]
    public static void Handle(StartPostCommand action, LinkedInAutomaBrowserService browserService, LinkedInAutomaTaskManager taskManager)
    {
        foreach (var account in action.Accounts)
        {
            var browser = browserService.FindBrowser(account.Id);
            taskManager.Execute(new LinkedInPostTask(browser)
            {
                Text = action.Text,
                Attachments = action.Attachments
            });
        }
    }
}
