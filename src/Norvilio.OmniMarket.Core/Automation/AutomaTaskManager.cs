/*
 * Queues and runs a module's tasks under per-type concurrency limits. Execute adds an entry,
 * notifies, and calls StartWaiting. Under _sync, StartWaiting starts each waiting entry whose
 * matching limits all have room, counting it against every limit whose type it belongs to. When a
 * task ends, its entry is removed and its counts released. Then a change is notified, its
 * completion set, and StartWaiting runs again to fill the freed slots.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.Actions;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.Automation;

/// <summary>
/// 执行模块的任务：按任务类型限制同时运行的数量，可取消，并通知任务的变化。
/// </summary>
public abstract class AutomaTaskManager<TAccount>(IServiceProvider services, IActionDispatcher dispatcher) where TAccount : AutomaAccount
{
    private readonly Lock _sync = new();
    /// <summary>
    /// Keyed by task type; a limit covers tasks of that type and all derived types.
    /// </summary>
    private readonly Dictionary<Type, Limit> _limits = [];
    private readonly List<Entry> _entries = [];

    /// <summary>
    /// 等待中与运行中的任务。
    /// </summary>
    public IReadOnlyList<AutomaTask> Tasks
    {
        get
        {
            lock (_sync) return [.. _entries.Select(x => x.Task)];
        }
    }

    /// <summary>
    /// 限制 <typeparamref name="TTask"/>（含派生类型）的任务同时运行的数量。
    /// </summary>
    public void SetMaxParallelism<TTask>(int maxDegreeOfParallelism) where TTask : AutomaTask
    {
        lock (_sync)
        {
            if (!_limits.TryGetValue(typeof(TTask), out var limit))
            {
                _limits[typeof(TTask)] = limit = new Limit();
            }
            // Values below 1 become 1; waiting tasks are rechecked at once, so raising a limit
            // starts them.
            limit.Max = Math.Max(1, maxDegreeOfParallelism);
        }
        StartWaiting();
    }

    public virtual Task SetMaxDegreeOfParallelismAsync(int maxDegreeOfParallelism)
    {
        SetMaxParallelism<AutomaTask>(maxDegreeOfParallelism);
        return Task.CompletedTask;
    }

    public virtual int GetMaxDegreeOfParallelism()
    {
        // Reports only the limit set for AutomaTask itself, or int.MaxValue when none was set.
        lock (_sync) return _limits.TryGetValue(typeof(AutomaTask), out var limit) ? limit.Max : int.MaxValue;
    }

    /// <summary>
    /// 加入任务，可运行时运行；返回的任务在其结束时完成。
    /// </summary>
    public Task Execute(AutomaTask task)
    {
        var entry = new Entry(task);
        lock (_sync) _entries.Add(entry);
        dispatcher.Notify(new AutomaTaskChangedEvent(task));
        StartWaiting();
        return entry.Completion.Task;
    }

    public void Cancel(AutomaTask task)
    {
        // Only signals the token; the entry stays in the list until its run ends.
        lock (_sync) _entries.FirstOrDefault(x => x.Task == task)?.Cancellation.Cancel();
    }

    /// <summary>
    /// 取消符合条件的任务，并等待它们结束。
    /// </summary>
    public Task CancelAsync(Func<AutomaTask, bool> predicate)
    {
        Entry[] entries;
        lock (_sync) entries = [.. _entries.Where(x => predicate(x.Task))];
        foreach (var entry in entries) entry.Cancellation.Cancel();
        // Completes once every matched task has actually ended, not just been signalled.
        return Task.WhenAll(entries.Select(x => x.Completion.Task));
    }

    private void StartWaiting()
    {
        List<Entry> started = [];
        lock (_sync)
        {
            foreach (var entry in _entries.Where(x => !x.Started))
            {
                var limits = _limits.Where(x => x.Key.IsInstanceOfType(entry.Task)).Select(x => x.Value).ToArray();
                // A cancelled entry starts even over its limits, so it can end promptly and
                // complete its waiters. With a max of 2 and 2 running, a third waits unless
                // cancelled.
                if (!entry.Cancellation.IsCancellationRequested && limits.Any(x => x.Running >= x.Max)) continue;
                foreach (var limit in limits) limit.Running++;
                entry.Limits = limits;
                entry.Started = true;
                started.Add(entry);
            }
        }
        foreach (var entry in started)
        {
            // Started on the thread pool outside the lock, so the caller returns without waiting
            // for the task.
            _ = Task.Run(() => RunAsync(entry));
        }
    }

    private async Task RunAsync(Entry entry)
    {
        dispatcher.Notify(new AutomaTaskChangedEvent(entry.Task));
        await entry.Task.RunAsync(services, entry.Cancellation.Token);
        lock (_sync)
        {
            // Removal and count release happen together under the lock, before waiting tasks are
            // rechecked.
            _entries.Remove(entry);
            foreach (var limit in entry.Limits) limit.Running--;
        }
        dispatcher.Notify(new AutomaTaskChangedEvent(entry.Task));
        entry.Completion.TrySetResult();
        StartWaiting();
    }

    private sealed class Limit
    {
        /// <summary>
        /// Unlimited until SetMaxParallelism sets a value.
        /// </summary>
        public int Max = int.MaxValue;
        public int Running;
    }

    private sealed class Entry(AutomaTask task)
    {
        public AutomaTask Task { get; } = task;
        public CancellationTokenSource Cancellation { get; } = new();
        public TaskCompletionSource Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public Limit[] Limits = [];
        public bool Started;
    }
}
