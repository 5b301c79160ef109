/*
 * Deletes the given sessions in the database with ExecuteDeleteAsync, without loading them. It
 * then removes each matching session from the state and closes its browser in the main window,
 * which must be an EmbedBlazorWindow, before committing the state.
 */
using System.ComponentModel;
using Lantern;
using Microsoft.EntityFrameworkCore;
using Norvilio.OmniMarket.Aggregation.Services;
using Norvilio.OmniMarket.Windows;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Aggregation.Actions;

/// <summary>
/// 删除会话并关闭它们的浏览器。
/// </summary>
[Description("删除会话")]
public record BrowserRemoveCommand(IReadOnlyList<string> Ids)
{
    [ActionHandler]
    public static async Task Handle(BrowserRemoveCommand action, AggregationDbContext db, AggregationState state, ILanternApp app)
    {
        await db.Accounts.Where(x => action.Ids.Contains(x.Id)).ExecuteDeleteAsync();
        // ToList takes a copy of the matches first, because removing from state.Accounts while
        // enumerating the live query would break the loop.
        foreach (var account in state.Accounts.Where(x => action.Ids.Contains(x.Id)).ToList())
        {
            state.Accounts.Remove(account);
            await ((EmbedBlazorWindow)app.MainWindow).Browsers.CloseAsync(account.Id);
        }
        state.AcceptChanges();
    }
}
