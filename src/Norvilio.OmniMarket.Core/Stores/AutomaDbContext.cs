using Microsoft.EntityFrameworkCore;

namespace Norvilio.OmniMarket.Stores;

/// <summary>
/// 模块的 SQLite 数据库：账号、分组、触达与任务记录；模块在其上加自己的数据表。
/// </summary>
public abstract class AutomaDbContext<TAccount>(DbContextOptions options) : DbContext(options)
    where TAccount : AutomaAccount
{
    public DbSet<TAccount> Accounts { get; set; }

    public DbSet<AutomaAccountGroup> AccountGroups { get; set; }

    public DbSet<AutomaImSender> ImSenders { get; set; }

    public DbSet<AutomaImReceiver> ImReceivers { get; set; }

    public DbSet<AutomaImMessage> ImMessages { get; set; }

    public DbSet<AutomaTaskInfo> TaskInfos { get; set; }
}

/// <summary>
/// 创建数据库上下文，第一次使用时建立数据表。
/// </summary>
internal sealed class AutomaDbContextFactory<TDbContext>(DbContextOptions<TDbContext> options) : IDbContextFactory<TDbContext>
    where TDbContext : DbContext
{
    private static readonly Lock Sync = new();
    private static readonly HashSet<string> Created = [];

    public TDbContext CreateDbContext()
    {
        var db = (TDbContext)Activator.CreateInstance(typeof(TDbContext), options)!;
        lock (Sync)
        {
            if (Created.Add(db.Database.GetConnectionString() ?? string.Empty))
            {
                db.Database.EnsureCreated();
            }
        }
        return db;
    }
}
