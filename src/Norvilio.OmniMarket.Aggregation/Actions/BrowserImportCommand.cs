/*
 * Handles the add-session action. Each selected account gets a new id, the app key and one shared
 * creation time in Unix seconds, and an independent session uses its own id as BrowserId. The
 * accounts are saved to the database first and only then added to the in-memory state, which is
 * committed with AcceptChanges.
 */
using System.ComponentModel;
using Norvilio.OmniMarket.Aggregation.Services;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Aggregation.Actions;

/// <summary>
/// 添加会话：Users 来自 <see cref="AggregationBrowserFactory.ShowBrowserSelectDialog"/>。
/// </summary>
[Description("添加会话")]
public record BrowserImportCommand(string App, IReadOnlyList<AggregationAccount> Users)
{
    [ActionHandler]
    public static async Task Handle(BrowserImportCommand action, AggregationDbContext db, AggregationState state)
    {
        var ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        foreach (var account in action.Users)
        {
            account.Id = Guid.NewGuid().ToString("N");
            account.App = action.App;
            if (account.Independent) account.BrowserId = account.Id;
            account.WhenCreated = ts;
        }
        db.Accounts.AddRange(action.Users);
        await db.SaveChangesAsync();
        state.Accounts.AddRange(action.Users);
        state.AcceptChanges();
    }
}
