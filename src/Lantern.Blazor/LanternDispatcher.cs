/*
 * Gives Blazor a Dispatcher that runs its work on Avalonia's UI thread. Every InvokeAsync overload
 * runs the work item inline when called from the UI thread and otherwise queues it on Avalonia's
 * UI dispatcher. Only the Action overload swallows OperationCanceledException from queued work.
 */
using Avalonia.Threading;
using Microsoft.AspNetCore.Components;

namespace Lantern.Blazor;

internal class LanternDispatcher : Microsoft.AspNetCore.Components.Dispatcher
{
    public override bool CheckAccess()
    {
        return Avalonia.Threading.Dispatcher.UIThread.CheckAccess();
    }

    public override async Task InvokeAsync(Action workItem)
    {
        if (CheckAccess())
        {
            workItem();
        }
        else
        {
            // A cancelled dispatch of a plain Action finishes quietly instead of faulting the
            // returned task.
            try
            {
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(workItem);
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }
    }

    public override async Task InvokeAsync(Func<Task> workItem)
    {
        if (CheckAccess())
        {
            await workItem();
        }
        else
        {
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(workItem);
        }
    }

    public override async Task<TResult> InvokeAsync<TResult>(Func<TResult> workItem)
    {
        if (CheckAccess())
        {
            return workItem();
        }
        else
        {
            return await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(workItem);
        }
    }

    public override Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> workItem)
    {
        // Without async, the work item's task, or Avalonia's task, is returned directly with no
        // extra state machine.
        if (CheckAccess())
        {
            return workItem();
        }
        else
        {
            return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(workItem);
        }
    }
}
