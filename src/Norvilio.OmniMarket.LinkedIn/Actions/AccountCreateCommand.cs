/*
 * Creates one idle LinkedIn account with a fresh GUID id from the command's alias, language, group
 * and proxy, and passes it to the browser service in a single call.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

class AccountCreateCommand
{
    public int GroupId { get; set; }

    public int ProxyId { get; set; }

    public string? Alias { get; set; }

    public string? Language { get; set; }

    [ActionHandler]
    public static async Task Handle(AccountCreateCommand action, LinkedInAutomaBrowserService browserService)
    {
        // One timestamp feeds both fields, so a new account starts with equal creation and update
        // times.
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        await browserService.CreateBrowserAsync(new LinkedInAccount
        {
            Id = Guid.NewGuid().ToString(),
            Alias = action.Alias,
            Language = action.Language,
            GroupId = action.GroupId,
            ProxyId = action.ProxyId,
            Status = AutomaAccountStatus.Idle,
            WhenCreated = now,
            WhenUpdated = now
        });
    }
}
