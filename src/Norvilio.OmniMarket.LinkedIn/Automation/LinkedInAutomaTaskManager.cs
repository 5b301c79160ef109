/*
 * Task manager for LinkedIn that keeps the concurrency limit for browser tasks and the stored
 * setting in step.
 */
using System;
using System.Threading.Tasks;
using Norvilio.Automation;
using Norvilio.Cloud.Components;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.LinkedIn.Services;
using SourceGeneration.ActionDispatcher;
namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class LinkedInAutomaTaskManager : AutomaTaskManager<LinkedInAccount>
{
    private readonly LinkedInState state;
    private readonly ILocalStorage storage;

    public LinkedInAutomaTaskManager(
        LinkedInState state, ILocalStorage storage,
        IServiceProvider serviceProvider, IActionDispatcher dispatcher)
        : base(serviceProvider, dispatcher)
    {
        this.state = state;
        this.storage = storage;
    }

    public override async Task SetMaxDegreeOfParallelismAsync(int maxDegreeOfParallelism)
    {
        // The limit is applied to LinkedInAutomaBrowserTask right away, then written into the
        // state's settings object. The entire settings object is then saved to local storage, not
        // only this value.
        this.SetMaxParallelism<LinkedInAutomaBrowserTask>(maxDegreeOfParallelism);
        this.state.Settings.MaxDegreeOfParallelism = maxDegreeOfParallelism;
        await storage.SetSettings(state.Settings);
    }


    public override int GetMaxDegreeOfParallelism()
    {
        // This reads the stored setting rather than the manager's limit. The two agree as long as
        // changes go through SetMaxDegreeOfParallelism and startup applies the saved value.
        return state.Settings.MaxDegreeOfParallelism;
    }
}
