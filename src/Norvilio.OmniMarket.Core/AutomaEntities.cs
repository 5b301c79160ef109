/*
 * Entities for account groups, messaging senders and receivers, message records, finished-task
 * records, and the base type for data that tasks save and push. Groups and receivers use generated
 * change tracking. Display names on data-item properties become export column titles, and
 * ExcelIgnore keeps internal fields out of exports.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Norvilio.Automation;
using SourceGeneration.ChangeTracking;
using SourceGeneration.ExcelUtilities;
using SourceGeneration.Reflection;

namespace Norvilio.OmniMarket;

/// <summary>
/// 账号分组。
/// </summary>
[ChangeTracking]
public partial class AutomaAccountGroup
{
    public partial int Id { get; set; }

    public partial string Name { get; set; }

    public partial long WhenCreated { get; set; }
}

/// <summary>
/// 触达的发送账号，Id 为账号 Id。
/// </summary>
public class AutomaImSender
{
    public required string Id { get; set; }

    public long WhenCreated { get; set; }

    /// <summary>
    /// Not mapped, so it is not loaded from storage and stays null unless code assigns it.
    /// </summary>
    [NotMapped]
    public AutomaAccount? Account { get; set; }
}

/// <summary>
/// 触达的接收者（用户或公司主页地址）。
/// </summary>
[ChangeTracking]
public partial class AutomaImReceiver
{
    public partial string Id { get; set; }

    public partial AutomaImReceiveStatus Status { get; set; }

    public partial string? Error { get; set; }

    public partial long WhenCreated { get; set; }

    public partial long WhenUpdated { get; set; }
}

/// <summary>
/// Receiver progress; the Description attributes hold the display text.
/// </summary>
public enum AutomaImReceiveStatus
{
    [Description("待触达")]
    Pending,
    [Description("已完成")]
    Completed,
    [Description("失败")]
    Failed,
}

/// <summary>
/// 一次触达的记录。
/// </summary>
[SourceReflection]
public class AutomaImMessage : AutomaTaskDataItem
{
    [Display(Name = "账号")]
    public string? AccountId { get; set; }

    [Display(Name = "接收者")]
    public string? To { get; set; }

    [Display(Name = "成功")]
    public bool IsSuccess { get; set; }

    [Display(Name = "错误")]
    public string? Error { get; set; }

    [Display(Name = "关注")]
    public bool Follow { get; set; }

    [Display(Name = "点赞")]
    public bool PostLike { get; set; }

    [Display(Name = "评论")]
    public string? PostComment { get; set; }

    /// <summary>
    /// 同一次触达（开始到停止）的记录有相同的分组。
    /// </summary>
    [ExcelIgnore]
    public string? GroupId { get; set; }
}

/// <summary>
/// 任务产生的一条数据，由任务保存并推送到打开的数据视图。
/// </summary>
public abstract class AutomaTaskDataItem
{
    /// <summary>
    /// Assigned by the database when the item is saved.
    /// </summary>
    [ExcelIgnore]
    public long Id { get; set; }

    /// <summary>
    /// Unix time in milliseconds; the exporter converts it to local time.
    /// </summary>
    [Display(Name = "时间")]
    public long WhenCreated { get; set; }
}

/// <summary>
/// 已结束的任务。
/// </summary>
public class AutomaTaskInfo
{
    public required string Id { get; set; }

    public required string Name { get; set; }

    /// <summary>
    /// Copied from the task; it is the same value tasks push as DataType.
    /// </summary>
    public string? AssociatedType { get; set; }

    /// <summary>
    /// The browser's account Id for browser tasks, otherwise null.
    /// </summary>
    public string? AccountId { get; set; }

    public AutomaTaskStatus Status { get; set; }

    public string? Error { get; set; }

    public long WhenCreated { get; set; }

    /// <summary>
    /// Nonzero once the task has ended; only such tasks are recorded by the state service.
    /// </summary>
    public long WhenCompleted { get; set; }
}
