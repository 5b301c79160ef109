/*
 * Runs a handler over queued messages one drain loop at a time, with a single-slot semaphore
 * marking whether a drain is running. Each enqueue takes the slot, blocking until any running
 * drain ends. It then starts a drain that empties the queue and releases the slot. Wait and
 * WaitAsync take the slot and return it to wait out a drain, and CompleteAdding turns later
 * enqueues into no-ops.
 */
using System.Collections.Concurrent;

namespace Welrevel.Infrastructure;

/// <summary>
/// 表示一个线程安全的消息队列，用于并发处理消息
/// </summary>
/// <typeparam name="T">消息类型</typeparam>
/// <param name="handler">消息处理委托</param>
public sealed class MessageQueue<T>(Func<T, Task> handler) : IDisposable
{
    /// <summary>
    /// 存储消息的并发队列
    /// </summary>
    private readonly ConcurrentQueue<T> _queue = new();

    /// <summary>
    /// 用于同步处理消息的信号量
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// 处理消息的委托
    /// </summary>
    private readonly Func<T, Task> _messageHandler = handler;

    /// <summary>
    /// 指示添加消息是否已完成
    /// </summary>
    private bool _isAddingCompleted = false;

    /// <summary>
    /// 获取队列中当前消息数量
    /// </summary>
    public int Count => _queue.Count;

    /// <summary>
    /// 异步添加消息到队列中
    /// </summary>
    /// <param name="item">要添加的消息</param>
    /// <returns>异步操作任务</returns>
    public Task EnqueueAsync(T item)
    {
        // The flag check and the enqueue share this lock with CompleteAdding, so no item is added
        // once adding is marked complete.
        lock (_queue)
        {
            if (_isAddingCompleted)
            {
                return Task.CompletedTask;
            }
            _queue.Enqueue(item);
        }

        // Blocks the calling thread synchronously, even in this async method, until the previous
        // drain releases the slot.
        _semaphore.Wait();
        return ProcessAsync();
    }

    /// <summary>
    /// 同步添加消息到队列中
    /// </summary>
    /// <param name="item">要添加的消息</param>
    public void Enqueue(T item)
    {
        lock (_queue)
        {
            if (_isAddingCompleted)
            {
                return;
            }
            _queue.Enqueue(item);
        }

        _semaphore.Wait();
        // The drain task is not awaited; it keeps running and releases the slot itself once the
        // queue is empty.
        ProcessAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// 等待消息处理完成
    /// </summary>
    public void Wait()
    {
        _semaphore.Wait();
        _semaphore.Release();
    }

    /// <summary>
    /// 异步等待消息处理完成
    /// </summary>
    /// <returns>异步操作任务</returns>
    public async Task WaitAsync()
    {
        await _semaphore.WaitAsync();
        _semaphore.Release();
    }

    /// <summary>
    /// 异步处理队列中的消息
    /// </summary>
    private async Task ProcessAsync()
    {
        do
        {
            try
            {
                if (_queue.TryDequeue(out T? item))
                {
                    // A handler exception is swallowed and the loop moves on to the next message.
                    await _messageHandler(item).ConfigureAwait(false);
                }
            }
            catch
            {
                // 忽略处理消息时出现的异常
            }
        } while (!_queue.IsEmpty);

        _semaphore.Release();
    }

    /// <summary>
    /// 释放所有资源
    /// </summary>
    public void Dispose()
    {
        CompleteAdding();
        try
        {
            // Waits at most one second for a running drain; the result is ignored and the
            // semaphore is disposed either way.
            _semaphore.Wait(1000);
        }
        catch
        {
            // 忽略释放时出现的异常
        }
        _semaphore.Dispose();
    }

    /// <summary>
    /// 标记添加消息操作已完成
    /// </summary>
    public void CompleteAdding()
    {
        lock (_queue)
        {
            _isAddingCompleted = true;
        }
    }
}
