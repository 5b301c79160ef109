using Norvilio.Automation;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.States;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.Services;

/// <summary>
/// 触达：把待触达的接收者分给各发送账号（每个最多 MaxSentCount 个），每个发送账号一个任务；
/// 本次失败达到 MaxFailedCount 时停止。
/// </summary>
public abstract class AutomaImService<TAccount>(AutomaTaskManager<TAccount> taskManager, AutomaState<TAccount> state) where TAccount : AutomaAccount
{
    private List<AutomaTask> _tasks = [];
    private List<AutomaImReceiver> _receivers = [];
    private int _maxFailedCount;

    /// <summary>
    /// 本次触达的分组，开始时生成。
    /// </summary>
    public string GroupId { get; private set; } = string.Empty;

    protected abstract AutomaTask CreateTask(ImTaskOptions imTask, AutomaImParameters parameters);

    public void Start(AutomaImParameters parameters)
    {
        if (state.IsMessagingRunning) return;
        var pending = state.ImReceivers.Where(x => x.Status == AutomaImReceiveStatus.Pending).ToList();
        GroupId = Guid.NewGuid().ToString("N");
        List<AutomaTask> tasks = [];
        var count = 0;
        foreach (var sender in state.ImSenders.Where(x => x.Account != null))
        {
            var receivers = pending.Skip(count).Take(Math.Max(1, parameters.MaxSentCount)).ToList();
            if (receivers.Count == 0) break;
            count += receivers.Count;
            tasks.Add(CreateTask(new ImTaskOptions { Sender = sender.Id, Receivers = receivers }, parameters));
        }
        if (tasks.Count == 0) return;
        (_tasks, _receivers, _maxFailedCount) = (tasks, pending.Take(count).ToList(), parameters.MaxFailedCount);
        state.IsMessagingRunning = true;
        state.AcceptChanges();
        ((ICascadingChangeTracking)state).ChangesAccepted += CheckFailed;
        _ = RunAsync(tasks);
    }

    public Task StopAsync()
    {
        var tasks = _tasks;
        return taskManager.CancelAsync(tasks.Contains);
    }

    private async Task RunAsync(List<AutomaTask> tasks)
    {
        await Task.WhenAll(tasks.Select(taskManager.Execute));
        ((ICascadingChangeTracking)state).ChangesAccepted -= CheckFailed;
        state.IsMessagingRunning = false;
        state.AcceptChanges();
    }

    private void CheckFailed()
    {
        if (_maxFailedCount > 0 && _receivers.Count(x => x.Status == AutomaImReceiveStatus.Failed) >= _maxFailedCount)
        {
            _ = StopAsync();
        }
    }
}
