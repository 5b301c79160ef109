/*
 * Registers BrowserSimulatorManager as IBrowserSimulatorManager with TryAddSingleton, so an
 * existing registration stays in place and a second call changes nothing.
 */
using Lantern.AsService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lantern;

public static class LanternAppBuilderAsServiceExtensions
{
    /// <summary>注册默认的 <see cref="IBrowserSimulatorManager"/>（浏览器模拟器窗口）</summary>
    public static LanternAppBuilder UseAsService(this LanternAppBuilder builder)
    {
        builder.Services.TryAddSingleton<IBrowserSimulatorManager, BrowserSimulatorManager>();
        return builder;
    }
}
