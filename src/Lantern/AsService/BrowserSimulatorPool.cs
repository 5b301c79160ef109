using System.Security.Cryptography;
using System.Text;

namespace Lantern.AsService;

/// <summary>
/// 默认的 <see cref="IBrowserSimulatorPool"/>：租出的模拟器在其窗口关闭前都占一个名额；
/// 同一代理的模拟器共用一个用户数据子目录（一个浏览器进程，Cookie 共享），不同代理的互不影响。
/// </summary>
internal class BrowserSimulatorPool(IBrowserSimulatorManager manager, BrowserSimulatorOptions options, int size) : IBrowserSimulatorPool
{
    private readonly SemaphoreSlim _semaphore = new(size);

    public Task<BrowserSimulator> RentAsync(CancellationToken cancellationToken = default) => RentAsync(_ => { }, cancellationToken);

    public async Task<BrowserSimulator> RentAsync(Action<BrowserSimulatorOptions> configure, CancellationToken cancellationToken = default)
    {
        await _semaphore.WaitAsync(cancellationToken);
        try
        {
            var rentOptions = options.Clone();
            configure(rentOptions);
            var folder = string.IsNullOrEmpty(rentOptions.Proxy) ? "direct" : Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(rentOptions.Proxy)))[..12];
            rentOptions.UserDataFolder = Path.Combine(options.UserDataFolder ?? "", folder);
            var simulator = await manager.CreateAsync(rentOptions, cancellationToken);
            simulator.Window.Closed += (_, _) => _semaphore.Release();
            return simulator;
        }
        catch
        {
            _semaphore.Release();
            throw;
        }
    }
}
