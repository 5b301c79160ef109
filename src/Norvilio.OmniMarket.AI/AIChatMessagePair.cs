/*
 * Holds one chat exchange: a request, its response, and the request's settings, with change
 * tracking on the partial properties. Its token count drives history trimming in
 * AIState.ToChatMessages.
 */
using Norvilio.Cloud.AI;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.AI;

[ChangeTracking(IncludeBase = true)]
public partial class AIChatMessagePair
{
	public AIChatMessagePair()
	{
	}
	public Guid Id { get; set; } = Guid.NewGuid();
	
	public required string Request { get; set; }
	
	public AIChatMessageType Type { get; set; }
	
	public string? Translate { get; set; }

	public int MaxWords { get; set; }

	public partial string? Response { get; set; }

	public partial string? Reasoning { get; set; }

	public partial AIChatTokenUsage? Usage { get; set; }
	
	public partial string? Error { get; set; }
	
	public partial AIChatMessageStatus Status { get; set; }

	public int GetUsageTokenCount()
	{
		if (Usage is not null)
		{
			return Usage.TotalTokenCount;
		}

		// Without reported usage, character lengths approximate tokens. For example, a
		// 30-character request and a 50-character response count as 80.
		return Request.Length + (Response?.Length ?? 0);
	}
}
