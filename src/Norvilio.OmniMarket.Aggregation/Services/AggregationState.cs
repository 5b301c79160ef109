/*
 * Holds the aggregation account list in a change-tracking collection, so edits to the accounts can
 * be detected and saved later.
 */
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.Aggregation.Services;

/// <summary>
/// 社媒聚合的会话列表（启动时从数据库读取）。
/// </summary>
[ChangeTracking]
public partial class AggregationState
{
    public ChangeTrackingList<AggregationAccount> Accounts { get; } = [];
}
