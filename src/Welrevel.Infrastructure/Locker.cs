using System.Collections.Concurrent;

namespace Welrevel.Infrastructure;

/// <summary>
///  提供异步"键值锁"的实现，特别是用于资源管理场景。可用于确保对特定资源的独占访问
/// </summary>
/// <typeparam name="TKey">用作锁标识符的键类型</typeparam>
public sealed class Locker<TKey> : IDisposable
{
    /// <summary>
    /// 获取全局默认的键值锁
    /// </summary>
    public static readonly Locker<TKey> Default = new Locker<TKey>();

    /// <summary>
    /// 默认锁超时时间
    /// </summary>
    private readonly TimeSpan _defaultTimeout;

    /// <summary>
    /// 表示对象是否已被释放
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// 线程安全的信号量字典，存储每个锁键对应的信号量
    /// </summary>
    private readonly ConcurrentDictionary<TKey, SemaphoreSlim> _lockers = new();

    /// <summary>
    /// 初始化 Locker{TKey} 类的新实例
    /// </summary>
    public Locker()
    {
        _defaultTimeout = Timeout.InfiniteTimeSpan;
    }

    /// <summary>
    /// 使用指定的超时时间初始化 Locker{TKey} 类的新实例
    /// </summary>
    /// <param name="defaultTimeout">获取默认锁超时时间</param>
    public Locker(TimeSpan defaultTimeout)
    {
        _defaultTimeout = defaultTimeout;
    }

    /// <summary>
    /// 释放所有资源
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        foreach (var semaphore in _lockers.Values)
        {
            semaphore.Dispose();
        }

        _lockers.Clear();
    }

    /// <summary>
    /// 锁定指定键的资源
    /// </summary>
    /// <param name="key">要锁定的键</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>可释放的锁对象</returns>
    /// <exception cref="TimeoutException">锁定操作超时</exception>
    public IDisposable Lock(TKey key, CancellationToken cancellationToken = default)
    {
        EnsureNotDisposed();
        var semaphore = _lockers.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        if (!semaphore.Wait(_defaultTimeout, cancellationToken))
        {
            throw new TimeoutException($"Lock key '{key}' timeout");
        }
        return CreateDisposable(key, semaphore);
    }

    /// <summary>
    /// 使用指定的超时时间锁定指定键的资源
    /// </summary>
    /// <param name="key">要锁定的键</param>
    /// <param name="timeout">超时时间</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>可释放的锁对象</returns>
    /// <exception cref="TimeoutException">锁定操作超时</exception>
    public IDisposable Lock(TKey key, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        EnsureNotDisposed();
        var semaphore = _lockers.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        if (!semaphore.Wait(timeout, cancellationToken))
        {
            throw new TimeoutException($"Lock key '{key}' timeout");
        }
        return CreateDisposable(key, semaphore);
    }

    /// <summary>
    /// 异步锁定指定键的资源
    /// </summary>
    /// <param name="key">要锁定的键</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>表示异步操作的任务，并包含可释放的锁对象</returns>
    /// <exception cref="TimeoutException">锁定操作超时</exception>
    public async Task<IDisposable> LockAsync(TKey key, CancellationToken cancellationToken = default)
    {
        EnsureNotDisposed();
        var semaphore = _lockers.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        if (!await semaphore.WaitAsync(_defaultTimeout, cancellationToken).ConfigureAwait(false))
        {
            throw new TimeoutException($"Lock key '{key}' timeout");
        }

        return CreateDisposable(key, semaphore);
    }

    /// <summary>
    /// 使用指定的超时时间异步锁定指定键的资源
    /// </summary>
    /// <param name="key">要锁定的键</param>
    /// <param name="timeout">超时时间</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>表示异步操作的任务，并包含可释放的锁对象</returns>
    /// <exception cref="TimeoutException">锁定操作超时</exception>
    public async Task<IDisposable> LockAsync(TKey key, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        EnsureNotDisposed();
        var semaphore = _lockers.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        if (!await semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
        {
            throw new TimeoutException($"Lock key '{key}' timeout");
        }

        return CreateDisposable(key, semaphore);
    }

    /// <summary>
    /// 创建可释放的锁对象
    /// </summary>
    /// <param name="key">锁的键</param>
    /// <param name="semaphore">信号量</param>
    /// <returns>可释放的锁对象</returns>
    private Disposable CreateDisposable(TKey key, SemaphoreSlim semaphore)
    {
        return new Disposable(_ => semaphore.Release(), key);
    }

    /// <summary>
    /// 确保对象未被释放，如果已被释放则抛出异常
    /// </summary>
    private void EnsureNotDisposed() => ObjectDisposedException.ThrowIf(_disposed, nameof(Locker<TKey>));

    /// <summary>
    /// 表示可释放的锁对象
    /// </summary>
    private sealed class Disposable : IDisposable
    {
        /// <summary>
        /// 释放操作
        /// </summary>
        private Action<TKey> _disposeAction;

        /// <summary>
        /// 锁的键
        /// </summary>
        private TKey _key;

        /// <summary>
        /// 初始化 Disposable 类的新实例
        /// </summary>
        /// <param name="disposeAction">释放操作</param>
        /// <param name="key">锁的键</param>
        public Disposable(Action<TKey> disposeAction, TKey key)
        {
            _disposeAction = disposeAction;
            _key = key;
        }

        /// <summary>
        /// 释放锁
        /// </summary>
        public void Dispose()
        {
            _disposeAction(_key);
        }
    }
}
