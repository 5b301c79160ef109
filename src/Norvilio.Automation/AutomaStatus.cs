using System.ComponentModel;

namespace Norvilio.Automation;

/// <summary>
/// 账号状态。
/// </summary>
public enum AutomaAccountStatus
{
    [Description("未登录")]
    Idle,
    [Description("已登录")]
    Normal,
    [Description("离线")]
    Offline,
    [Description("已停用")]
    Suspended,
    /// <summary>
    /// 登录检查写入的在线状态，与 <see cref="Normal"/> 是同一状态。
    /// </summary>
    Online = Normal,
}

/// <summary>
/// 账号浏览器窗口的状态。
/// </summary>
public enum AutomaBrowserStatus
{
    [Description("未运行")]
    Stopped,
    [Description("运行中")]
    Running,
}
