using Microsoft.EntityFrameworkCore;
using Norvilio.OmniMarket.States;
using Norvilio.OmniMarket.Stores;

namespace Norvilio.OmniMarket.Services;

/// <summary>
/// 触达的发送账号与接收者的维护（数据库与状态）。
/// </summary>
public class AutomaImViewService<TAccount>(AutomaDbContext<TAccount> db, AutomaState<TAccount> state) where TAccount : AutomaAccount
{
    public async Task AddSendersAsync(IEnumerable<TAccount> accounts)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var senders = accounts.Where(x => state.ImSenders.All(y => y.Id != x.Id))
            .Select(x => new AutomaImSender { Id = x.Id, Account = x, WhenCreated = now }).ToList();
        db.ImSenders.AddRange(senders);
        await db.SaveChangesAsync();
        foreach (var sender in senders) state.ImSenders.Add(sender);
        state.AcceptChanges();
    }

    public async Task RemoveSendersAsync(IReadOnlyCollection<string> ids)
    {
        await db.ImSenders.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync();
        foreach (var sender in state.ImSenders.Where(x => ids.Contains(x.Id)).ToList()) state.ImSenders.Remove(sender);
        state.AcceptChanges();
    }

    /// <summary>
    /// 加入待触达的接收者，已有的跳过。
    /// </summary>
    public async Task AddReceiversAsync(IEnumerable<string> ids)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var receivers = ids.Distinct().Where(x => state.ImReceivers.All(y => y.Id != x))
            .Select(x => new AutomaImReceiver { Id = x, WhenCreated = now, WhenUpdated = now }).ToList();
        db.ImReceivers.AddRange(receivers);
        await db.SaveChangesAsync();
        state.ImReceivers.AddRange(receivers);
        state.AcceptChanges();
    }

    public async Task RemoveReceiversAsync(IReadOnlyCollection<string> ids)
    {
        await db.ImReceivers.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync();
        foreach (var receiver in state.ImReceivers.Where(x => ids.Contains(x.Id)).ToList()) state.ImReceivers.Remove(receiver);
        state.AcceptChanges();
    }

    /// <summary>
    /// 所有接收者恢复为待触达。
    /// </summary>
    public async Task ResetReceiversAsync()
    {
        await db.ImReceivers.ExecuteUpdateAsync(x => x.SetProperty(y => y.Status, AutomaImReceiveStatus.Pending).SetProperty(y => y.Error, (string?)null));
        foreach (var receiver in state.ImReceivers)
        {
            receiver.Status = AutomaImReceiveStatus.Pending;
            receiver.Error = null;
        }
        state.AcceptChanges();
    }
}
