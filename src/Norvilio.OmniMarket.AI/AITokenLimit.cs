/*
 * Token budget used by ToChatMessages when trimming the conversation history.
 */
namespace Norvilio.OmniMarket.AI;

class AITokenLimit
{
	public const int ConversationTokenLimit = 16384;
}
