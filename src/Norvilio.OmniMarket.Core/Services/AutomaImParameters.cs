namespace Norvilio.OmniMarket.Services;

/// <summary>
/// 触达参数，保存在模块设置中。
/// </summary>
public class AutomaImParameters
{
    public int MinIntervalSeconds { get; set; } = 30;

    public int MaxIntervalSeconds { get; set; } = 60;

    /// <summary>
    /// 每个发送账号最多触达的接收者数量。
    /// </summary>
    public int MaxSentCount { get; set; } = 20;

    /// <summary>
    /// 本次触达失败达到该数量时停止，0 为不限。
    /// </summary>
    public int MaxFailedCount { get; set; } = 3;

    public bool Follow { get; set; } = true;

    public bool Friend { get; set; }

    public bool PostLike { get; set; }

    public bool IsCommentPost { get; set; }

    public string? PostComment { get; set; }

    /// <summary>
    /// 选中的评论话术。
    /// </summary>
    public IEnumerable<string>? CommentTemplates { get; set; }
}

/// <summary>
/// 一个发送账号的触达任务的内容。
/// </summary>
public class ImTaskOptions
{
    /// <summary>
    /// 发送账号 Id。
    /// </summary>
    public required string Sender { get; set; }

    public required IReadOnlyList<AutomaImReceiver> Receivers { get; set; }
}

/// <summary>
/// 养号参数。
/// </summary>
public class AutomaTrainParameters
{
    /// <summary>
    /// 失败达到该次数时停止。
    /// </summary>
    public int MaxFaulted { get; set; }
}
