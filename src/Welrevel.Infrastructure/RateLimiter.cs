namespace Welrevel.Infrastructure;

/// <summary>
/// 速率限制器，用于控制方法调用的频率
/// </summary>
public sealed class RateLimiter : IDisposable
{
    /// <summary>
    /// 是否在时间窗口的开始执行
    /// </summary>
    private readonly bool _leading;

    /// <summary>
    /// 是否在时间窗口的结束执行
    /// </summary>
    private readonly bool _trailing;

    /// <summary>
    /// 是否重置计时器
    /// </summary>
    private readonly bool _reset;

    /// <summary>
    /// 内部计时器
    /// </summary>
    private readonly System.Timers.Timer _timer;

    /// <summary>
    /// 回调操作
    /// </summary>
    private Action? _callback;

    /// <summary>
    /// 标记是否已释放
    /// </summary>
    private volatile bool _disposed;

    /// <summary>
    /// 标记计时器是否正在运行 (0=false, 1=true)
    /// </summary>
    private int _timerRunning;

    /// <summary>
    /// 标记是否有排队的调用 (0=false, 1=true)
    /// </summary>
    private int _queued;

    /// <summary>
    /// 创建一个防抖动函数，延迟执行直到在指定时间内没有任何调用
    /// </summary>
    /// <param name="timeSpan">延迟时间</param>
    /// <param name="reset">是否在有新调用时重置计时器</param>
    /// <returns>创建的速率限制器实例</returns>
    public static RateLimiter Debounce(TimeSpan timeSpan, bool reset = false)
    {
        return new RateLimiter(timeSpan, false, true, reset);
    }

    /// <summary>
    /// 创建一个节流函数，最多每指定时间间隔执行一次函数
    /// </summary>
    /// <param name="timeSpan">时间窗口</param>
    /// <param name="reset">是否重置计时器</param>
    /// <returns>创建的速率限制器实例</returns>
    public static RateLimiter Throttle(TimeSpan timeSpan, bool reset = false)
    {
        return new RateLimiter(timeSpan, true, false, reset);
    }

    /// <summary>
    /// 私有构造函数，初始化速率限制器
    /// </summary>
    /// <param name="wait">等待时间</param>
    /// <param name="leading">是否在前缘执行</param>
    /// <param name="trailing">是否在后缘执行</param>
    /// <param name="reset">是否重置计时器</param>
    /// <exception cref="ArgumentException"></exception>
    private RateLimiter(TimeSpan wait, bool leading, bool trailing, bool reset)
    {
        if (!leading && !trailing)
        {
            throw new ArgumentException("One or both of leading/trailing must be true.");
        }

        if (wait <= TimeSpan.Zero)
        {
            throw new ArgumentException("wait timespan must be greater than zero");
        }

        _leading = leading;
        _trailing = trailing;
        _reset = reset;
        _timer = new System.Timers.Timer(wait.TotalMilliseconds) { AutoReset = false };
        _timer.Elapsed += TimerElapsed;
    }

    /// <summary>
    /// 计时器触发事件处理
    /// </summary>
    private void TimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // 将计时器标记为未运行
        Interlocked.Exchange(ref _timerRunning, 0);

        if (_disposed)
        {
            return;
        }

        // 如果有排队的调用，在计时器后执行它
        if (Interlocked.Exchange(ref _queued, 0) == 1)
        {
            _callback?.Invoke(); // 这是一个 trailing 调用
        }
    }

    /// <summary>
    /// 调用速率限制的回调函数
    /// </summary>
    /// <param name="callback">要执行的回调函数</param>
    public void Invoke(Action callback)
    {
        if (_disposed)
        {
            return;
        }

        _callback = callback;

        // 使用原子操作启动计时器
        if (Interlocked.CompareExchange(ref _timerRunning, 1, 0) == 0)
        {
            // 我们是第一个调用者
            if (_leading)
            {
                callback(); // 这是一个 leading 调用
            }
            else if (_trailing)
            {
                Interlocked.Exchange(ref _queued, 1); // 排队等待执行
            }

            StartTimer(); // 立即启动计时器
            return;
        }

        // 计时器已经在运行
        if (_trailing)
        {
            Interlocked.Exchange(ref _queued, 1);
        }

        if (_reset)
        {
            RestartTimer();
        }
    }

    /// <summary>
    /// 启动计时器
    /// </summary>
    private void StartTimer()
    {
        try
        {
            _timer.Start();
            Interlocked.Exchange(ref _timerRunning, 1);
        }
        catch
        {
            // 如果启动计时器失败，重置标志
            Interlocked.Exchange(ref _timerRunning, 0);
        }
    }

    /// <summary>
    /// 重置计时器
    /// </summary>
    private void RestartTimer()
    {
        try
        {
            _timer.Stop();
            _timer.Start();
            Interlocked.Exchange(ref _timerRunning, 1);
        }
        catch
        {
            // 如果重启计时器失败，重置标志
            Interlocked.Exchange(ref _timerRunning, 0);
        }
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _timer.Elapsed -= TimerElapsed;
        _timer.Dispose();
        _callback = null;

        // 确保不会执行任何挂起的操作
        Interlocked.Exchange(ref _queued, 0);
    }
}
