/*
 * Wraps a task in a continuation that runs on any outcome, so awaiting yields the result, or
 * default on fault or cancel.
 */
using System.Runtime.CompilerServices;

namespace Welrevel.Infrastructure;

public static class TaskExtensions
{
    public static ConfiguredTaskAwaitable<T?> IgnoreException<T>(this Task<T> task)
    {
        return task.ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : default).ConfigureAwait(false);
    }

    public static ConfiguredTaskAwaitable IgnoreException(this Task task)
    {
        return task.ContinueWith(t => { }).ConfigureAwait(false);
    }
}
