namespace Norvilio.Cloud.AI;

/// <summary>
/// 会话消息，角色为 "user" 或 "assistant"。
/// </summary>
public record AIChatMessage(string Role, string Content);

public class AIChatTokenUsage
{
    public int TotalTokenCount { get; set; }
}

/// <summary>
/// 流式回复的一段：推理、内容或最后的用量，每段只带其一。
/// </summary>
public class AIChatStreamingUpdate
{
    public string? ReasoningContent { get; set; }

    public string? Content { get; set; }

    public AIChatTokenUsage? Usage { get; set; }
}
