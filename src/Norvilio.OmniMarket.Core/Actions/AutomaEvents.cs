using Norvilio.Automation;

namespace Norvilio.OmniMarket.Actions;

/// <summary>
/// 任务加入、开始或结束。
/// </summary>
public sealed record AutomaTaskChangedEvent(AutomaTask Task);

/// <summary>
/// 任务保存了数据，打开的同类数据视图随之刷新。
/// </summary>
public sealed record AutomaTaskDataPushedEvent(string DataType, IReadOnlyList<AutomaTaskDataItem> Items);
