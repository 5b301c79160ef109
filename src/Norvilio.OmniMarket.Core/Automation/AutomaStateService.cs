/*
 * Base startup service for a module. On start it subscribes to task-changed events, and for each
 * finished task the module claims it writes an AutomaTaskInfo row through a scoped module database
 * context. Subclasses override CanHandle to claim tasks and may override StartAsync to load data,
 * calling the base to keep the subscription.
 */
using Microsoft.Extensions.DependencyInjection;
using Norvilio.Automation;
using Norvilio.OmniMarket.Actions;
using Norvilio.OmniMarket.Services;
using Norvilio.OmniMarket.Stores;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Automation;

/// <summary>
/// 模块的状态服务，随应用启动：加载模块的数据，并记录它处理的任务。
/// </summary>
public abstract class AutomaStateService<TAccount> : INorvilioService where TAccount : AutomaAccount
{
    private readonly IServiceProvider _services;

    protected AutomaStateService(IServiceProvider services) => _services = services;

    /// <summary>
    /// 任务结束时是否由本服务记录。
    /// </summary>
    protected virtual bool CanHandle(AutomaTask task) => false;

    protected virtual Task StartAsync(CancellationToken cancellationToken)
    {
        // Runs after each successful dispatch of the event. A task with WhenCompleted 0 is still
        // waiting or running, so only its final notification saves a row.
        _services.GetRequiredService<IActionDispatcher>().Subscribe(typeof(AutomaTaskChangedEvent), ActionDispatchStatus.Success, (action, _) =>
        {
            var task = ((AutomaTaskChangedEvent)action).Task;
            return task.WhenCompleted > 0 && CanHandle(task) ? SaveTaskInfoAsync(task) : Task.CompletedTask;
        });
        return Task.CompletedTask;
    }

    Task INorvilioService.StartAsync(CancellationToken cancellationToken) => StartAsync(cancellationToken);

    private async Task SaveTaskInfoAsync(AutomaTask task)
    {
        // A new scope per save gives a fresh context, since this runs from event callbacks outside
        // any request scope.
        await using var scope = _services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<AutomaDbContext<TAccount>>();
        db.TaskInfos.Add(new AutomaTaskInfo
        {
            Id = task.Id,
            Name = task.Name,
            AssociatedType = task.AssociatedType,
            AccountId = (task as IAutomaBrowserTask)?.Browser.Id,
            Status = task.Status,
            Error = task.Error,
            WhenCreated = task.WhenCreated,
            WhenCompleted = task.WhenCompleted,
        });
        await db.SaveChangesAsync();
    }
}
