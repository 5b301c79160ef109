namespace Lantern.AsService;

/// <summary>
/// 默认的 <see cref="IBrowserSimulatorPool"/>：租出的模拟器在其窗口关闭前都占一个名额；
/// 每个名额有自己的用户数据子目录（一个环境一个浏览器进程，代理互不影响）。
/// </summary>
internal class BrowserSimulatorPool(IBrowserSimulatorManager manager, BrowserSimulatorOptions options, int size) : IBrowserSimulatorPool
{
    private readonly SemaphoreSlim _semaphore = new(size);
    private readonly bool[] _slots = new bool[size];

    public Task<BrowserSimulator> RentAsync(CancellationToken cancellationToken = default) => RentAsync(_ => { }, cancellationToken);

    public async Task<BrowserSimulator> RentAsync(Action<BrowserSimulatorOptions> configure, CancellationToken cancellationToken = default)
    {
        await _semaphore.WaitAsync(cancellationToken);
        int slot;
        lock (_slots)
        {
            slot = Array.IndexOf(_slots, false);
            _slots[slot] = true;
        }
        void Release()
        {
            lock (_slots) _slots[slot] = false;
            _semaphore.Release();
        }
        try
        {
            var rentOptions = options.Clone();
            configure(rentOptions);
            rentOptions.UserDataFolder = Path.Combine(options.UserDataFolder ?? "", slot.ToString());
            var simulator = await manager.CreateAsync(rentOptions, cancellationToken);
            simulator.Window.Closed += (_, _) => Release();
            return simulator;
        }
        catch
        {
            Release();
            throw;
        }
    }
}
