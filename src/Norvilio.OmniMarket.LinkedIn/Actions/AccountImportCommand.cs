/*
 * Turns a list of username, password and recovery email entries into idle LinkedIn accounts that
 * share one group, proxy and creation time, then passes the whole list to the browser service in
 * one call.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Actions;

class AccountImportItem
{
    public required string UserName { get; set; }

    public required string Password { get; set; }

    public required string RecoveryEmail { get; set; }
}

class AccountImportCommand
{
    public required int GroupId { get; set; }

    public required int ProxyId { get; set; }

    public required IReadOnlyList<AccountImportItem> Accounts { get; set; }

    [ActionHandler]
    public static async Task Handle(AccountImportCommand action, LinkedInAutomaBrowserService browserService)
    {
        // Read once before the projection, so every imported account gets the same millisecond
        // timestamp.
        long ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var accounts = action.Accounts.Select(x => new LinkedInAccount
        {
            Id = Guid.NewGuid().ToString(),
            UserName = x.UserName,
            Password = x.Password,
            RecoveryEmail = x.RecoveryEmail,
            GroupId = action.GroupId,
            ProxyId = action.ProxyId,
            Status = AutomaAccountStatus.Idle,
            WhenCreated = ts,
            WhenUpdated = ts
        }).ToList();
        // ToList runs the projection here, so each GUID is generated once, and an empty Accounts
        // list reaches the service as an empty list.
        await browserService.CreateBrowserAsync(accounts);
    }
}
