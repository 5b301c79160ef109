namespace Welrevel.Infrastructure;

/// <summary>
/// 工作单元接口，用于管理事务
/// </summary>
public interface IUnitOfWork
{
    /// <summary>
    /// 开始事务
    /// </summary>
    /// <returns>事务对象</returns>
    ITransaction BeginTransaction();

    /// <summary>
    /// 开始事务
    /// </summary>
    /// <returns>事务对象</returns>
    Task<ITransaction> BeginTransactionAsync();
}

/// <summary>
/// 事务接口，用于管理事务的提交和回滚
/// </summary>
public interface ITransaction : IDisposable
{
    /// <summary>
    /// 提交事务
    /// </summary>
    void Commit();

    /// <summary>
    /// 异步提交事务
    /// </summary>
    /// <returns>异步任务</returns>
    Task CommitAsync();

    /// <summary>
    /// 回滚事务
    /// </summary>
    void Rollback();

    /// <summary>
    /// 异步回滚事务
    /// </summary>
    /// <returns>异步任务</returns>
    Task RollbackAsync();
}
