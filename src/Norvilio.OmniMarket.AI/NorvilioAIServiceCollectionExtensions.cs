/*
 * Registers AIState and ChatCompletionService as singletons, so each service provider shares one
 * instance of each.
 */
using Norvilio.Cloud.AI;
using Microsoft.Extensions.DependencyInjection;
using Norvilio.OmniMarket.AI.Services;

namespace Norvilio.OmniMarket.AI;

public static class NorvilioAIServiceCollectionExtensions
{
	public static IServiceCollection AddNorvilioAI(this IServiceCollection services)
	{
		services.AddSingleton<AIState>();

		services.AddSingleton<ChatCompletionService>();
		
		return services;
	}
}
