/*
 * Shared AI state holding the chat history, the translation and creation settings, and the run
 * flags, with change tracking on the partial properties. ToChatMessages turns the history into
 * role-tagged messages, keeping only the newest pairs that fit under
 * AITokenLimit.ConversationTokenLimit.
 */
using Norvilio.Cloud.AI;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.AI;

[ChangeTracking(IncludeBase = true)]
partial class AIState : State<AIState>
{
	public partial bool IsChatRuning { get; set;}

	public partial int ChatResponseTimestamp { get; set; }
	
	public bool ReasoningEnabled { get; set; }
	
	public ChangeTrackingList<AIChatMessagePair> Messages { get; set; } = new();
	
	public static readonly string[] Languages =
	[
		"中文",
		"英语",
		"西班牙语",
		"法语",
		"德语",
		"日语",
		"韩语",
		" 俄语",
		"阿拉伯语",
		"葡萄牙语",
		"印地语",
		"泰语",
		"越南语",
		"意大利语",
		"荷兰语",
		"土耳其语",
		"瑞典语",
		"希腊语",
		"波斯语",
	];

	public string TranslateSource { get; set; } = "自动检测";
	
	public string TranslateTarget { get; set; } = "英语";
	
	public short CreationMaxWords { get; set; } = 100;
	
	
	public int GetCurrentTokens()
	{
		return Messages.Sum(x => x.Usage?.TotalTokenCount??0);
	}

	public List<AIChatMessage> ToChatMessages()
	{
		var messages = new List<AIChatMessage>();

		var currentTokens = 0;
		// The loop walks from newest to oldest, so recent pairs survive the cap. The first pair
		// that would reach the limit ends the walk. For example, 16000 tokens plus 400 reaches
		// 16384, so that pair and everything older are dropped.
		for (var index = Messages.Count - 1; index >= 0; index--)
		{
			var messagesPair = Messages[index];
			var newTokens = messagesPair.GetUsageTokenCount();
			if (currentTokens + newTokens >= AITokenLimit.ConversationTokenLimit)
			{
				break;
			}
			
			currentTokens += newTokens;
			
			if (!string.IsNullOrWhiteSpace(messagesPair.Response))
			{
				// The response is added before the request because the final Reverse restores
				// request-then-response order.
				messages.Add(new AIChatMessage("assistant", messagesPair.Response));
			}

			if (messagesPair.Type == AIChatMessageType.Chat)
			{
				messages.Add(new AIChatMessage("user", messagesPair.Request));
			}
			else if (messagesPair.Type == AIChatMessageType.Translate)
			{
				messages.Add(new AIChatMessage("user", messagesPair.Request + "\n 以上内容翻译为" + messagesPair.Translate));
			}
			else if (messagesPair.Type == AIChatMessageType.Creation)
			{
				messages.Add(new AIChatMessage("user", messagesPair.Request + "\n 按以上要求生成文案，字数在" + messagesPair.MaxWords + "以内"));
			}
		}
		
		messages.Reverse();
		
		return messages;
	}
}
