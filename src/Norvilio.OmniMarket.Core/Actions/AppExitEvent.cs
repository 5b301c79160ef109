/*
 * Close-request event with no data; Default is one shared instance used for every notification.
 */
namespace Norvilio.OmniMarket.Actions;

/// <summary>
/// 主窗口请求关闭（确认之前发出）。
/// </summary>
public sealed class AppExitEvent
{
    public static readonly AppExitEvent Default = new();
}
