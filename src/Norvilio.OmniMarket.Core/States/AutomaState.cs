using Norvilio.Cloud.Components.Authorization;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.States;

/// <summary>
/// 模块的状态：账号、分组、触达的发送者与接收者，以及模块的授权。
/// </summary>
[ChangeTracking]
public abstract partial class AutomaState<TAccount> where TAccount : AutomaAccount
{
    protected AutomaState(AuthState auth) => Auth = auth;

    protected AuthState Auth { get; }

    /// <summary>
    /// 订阅中没有该模块时为试用。
    /// </summary>
    public abstract bool IsTrial { get; }

    public abstract long BrowserQuota { get; }

    public abstract string AppName { get; }

    public abstract long AppId { get; }

    public ChangeTrackingList<TAccount> Accounts { get; } = [];

    public ChangeTrackingList<AutomaAccountGroup> AccountGroups { get; } = [];

    public ChangeTrackingList<AutomaImSender> ImSenders { get; } = [];

    public ChangeTrackingList<AutomaImReceiver> ImReceivers { get; } = [];

    /// <summary>
    /// 触达任务运行中。
    /// </summary>
    public partial bool IsMessagingRunning { get; set; }

    public TAccount? FindAccount(string id) => Accounts.FirstOrDefault(x => x.Id == id);
}
