/*
 * Defines the base for automation tasks and their lifecycle. A caller invokes RunAsync with a
 * service provider and a token. RunAsync stores them, creates a logger for the concrete type and
 * stamps the start time, then calls OnInitialized and RunCoreAsync, which by default calls
 * ExecuteAsync. Each outcome is recorded in Status, Error and the Unix-millisecond timestamps
 * instead of being thrown.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Norvilio.Automation;

/// <summary>
/// 自动化任务，由任务管理器执行。
/// </summary>
public abstract class AutomaTask
{
    /// <summary>
    /// Each instance gets a fresh GUID written as 32 hex digits without hyphens.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// 任务名称，显示在任务列表中。
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// 任务产生的数据类型，与数据视图的 DataType 相同。
    /// </summary>
    public virtual string AssociatedType => string.Empty;

    public IServiceProvider Services { get; private set; } = default!;

    public CancellationToken Cancellation { get; private set; }

    public ILogger Logger { get; private set; } = NullLogger.Instance;

    /// <summary>
    /// 任务使用的代理，为空时直连。
    /// </summary>
    public AutomaProxyInfo? Proxy { get; set; }

    public AutomaTaskStatus Status { get; private set; }

    public string? Error { get; private set; }

    public long WhenCreated { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public long WhenStarted { get; private set; }

    public long WhenCompleted { get; private set; }

    /// <summary>
    /// 执行前调用，此时 <see cref="Services"/> 已可用。
    /// </summary>
    protected virtual void OnInitialized()
    {
    }

    protected abstract Task ExecuteAsync();

    /// <summary>
    /// 执行任务本身，派生类可在前后准备与释放资源。
    /// </summary>
    protected virtual Task RunCoreAsync() => ExecuteAsync();

    /// <summary>
    /// 运行任务直到完成、失败或取消；不抛出异常，结果见 <see cref="Status"/> 与 <see cref="Error"/>。
    /// </summary>
    public async Task RunAsync(IServiceProvider services, CancellationToken cancellationToken)
    {
        Services = services;
        Cancellation = cancellationToken;
        // Falls back to the no-op logger when no ILoggerFactory is registered, so Logger is never
        // null inside the task.
        Logger = services.GetService<ILoggerFactory>()?.CreateLogger(GetType()) ?? NullLogger.Instance;
        WhenStarted = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Status = AutomaTaskStatus.Running;
        try
        {
            // A token that is already cancelled ends the task as Canceled without calling
            // OnInitialized.
            cancellationToken.ThrowIfCancellationRequested();
            OnInitialized();
            await RunCoreAsync();
            Status = AutomaTaskStatus.Completed;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            Status = AutomaTaskStatus.Canceled;
        }
        catch (Exception ex)
        {
            Error = ex.Message;
            Status = AutomaTaskStatus.Faulted;
            Logger.LogWarning(ex, "任务 {Name} 失败", Name);
        }
        WhenCompleted = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

public enum AutomaTaskStatus
{
    [Description("等待中")]
    Waiting,
    [Description("运行中")]
    Running,
    [Description("已完成")]
    Completed,
    [Description("失败")]
    Faulted,
    [Description("已取消")]
    Canceled,
}
