/*
 * EF Core context for the aggregation accounts. Its save also persists accounts held in the shared
 * AggregationState that were changed through other contexts but are not tracked by this one.
 */
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;

namespace Norvilio.OmniMarket.Aggregation.Services;

/// <summary>
/// 社媒聚合的 SQLite 数据库。
/// </summary>
public class AggregationDbContext(DbContextOptions<AggregationDbContext> options, AggregationState state) : DbContext(options)
{
    public DbSet<AggregationAccount> Accounts { get; set; }

    /// <summary>
    /// 状态中的会话由别的上下文读取或添加：修改过而这里没有跟踪的会话一并保存（如页面修改 AlwaysOn 后保存注入的上下文）。
    /// </summary>
    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // Only accounts that report changes and are detached here get attached. Accounts this
        // context already tracks keep their own entry state, and unchanged ones are skipped.
        foreach (var account in state.Accounts.Where(x => ((IChangeTracking)x).IsChanged && Entry(x).State == EntityState.Detached))
        {
            Update(account);
        }
        return base.SaveChangesAsync(cancellationToken);
    }
}
