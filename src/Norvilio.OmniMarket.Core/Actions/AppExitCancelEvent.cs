/*
 * Event for a cancelled exit; Default is one shared instance, since the event has no data.
 */
namespace Norvilio.OmniMarket.Actions;

/// <summary>
/// 用户取消了退出。
/// </summary>
public sealed class AppExitCancelEvent
{
    public static readonly AppExitCancelEvent Default = new();
}
