/*
 * Base for module tasks that store their output in the module database and then announce it to
 * open data views.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Automation;
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Stores;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Automation;

/// <summary>
/// 模块的任务：数据保存在模块的数据库中。
/// </summary>
public abstract class AutomaTask<TAccount, TDbContext> : AutomaTask
    where TAccount : AutomaAccount
    where TDbContext : AutomaDbContext<TAccount>
{
    /// <summary>
    /// 保存数据（编号由数据库生成），并推送给打开的 <see cref="AssociatedType"/> 数据视图。
    /// </summary>
    protected async Task SaveAndPushDataAsync<TData>(IEnumerable<TData> items) where TData : AutomaTaskDataItem
    {
        // Materialized once so the same items are saved and pushed; empty input does nothing.
        List<TData> list = [.. items];
        if (list.Count == 0) return;
        // A short-lived context from the factory, using the task's cancellation token.
        await using (var db = await Services.GetRequiredService<IDbContextFactory<TDbContext>>().CreateDbContextAsync(Cancellation))
        {
            db.Set<TData>().AddRange(list);
            await db.SaveChangesAsync(Cancellation);
        }
        // Notified after saving, so pushed items already carry their database Ids.
        Services.GetRequiredService<IActionDispatcher>().Notify(new AutomaTaskDataPushedEvent(AssociatedType, list));
    }
}
