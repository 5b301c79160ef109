/*
 * Edits an existing account: the account object held by its browser is attached to the database
 * context, changed, saved, applied back to the browser, and then the shared state's changes are
 * accepted.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Microsoft.EntityFrameworkCore;
using SourceGeneration.ActionDispatcher;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

class AccountUpdateCommand
{
    public required string Id { get; set; }

    public int GroupId { get; set; }

    public int ProxyId { get; set; }

    public string? Alias { get; set; }

    public string? Language { get; set; }

    [ActionHandler]
    public static async Task Handle(AccountUpdateCommand action, LinkedInAutomaBrowserService browserService, LinkedInDbContext db, LinkedInState state)
    {
        // Empty or whitespace-only aliases are stored as null rather than as blank text.
        if (string.IsNullOrWhiteSpace(action.Alias))
        {
            action.Alias = default;
        }
        AutomaBrowser browser = browserService.FindBrowser(action.Id);
        LinkedInAccount account = browser.GetState<LinkedInAccount>();
        // Attaching before the assignments lets the context detect them as modifications, so
        // SaveChangesAsync writes an update for this row.
        db.Attach(account);
        account.Alias = action.Alias;
        account.Language = action.Language;
        account.GroupId = action.GroupId;
        account.ProxyId = action.ProxyId;
        account.WhenUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        await db.SaveChangesAsync();
        browser.Apply(account);
        state.AcceptChanges();
    }
}
