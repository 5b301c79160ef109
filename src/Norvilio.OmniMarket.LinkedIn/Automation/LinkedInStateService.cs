/*
 * Loads the LinkedIn state at startup and claims LinkedIn tasks. StartAsync reads the saved
 * settings, normalizes them with Init and sets the concurrency limits. It then loads accounts,
 * groups, IM senders and IM receivers from the database into the state and registers a browser for
 * each account. Accounts must be in the state before senders are restored, because senders are
 * matched to accounts there.
 */
using Norvilio.Automation;
using Norvilio.Cloud.Components;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.States;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SourceGeneration.ActionDispatcher;

namespace Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Automation.Tasks;
using Norvilio.OmniMarket.LinkedIn.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal class LinkedInStateService : AutomaStateService<LinkedInAccount>
{
    private readonly LinkedInAutomaBrowserService browserService;
    private readonly LinkedInAutomaTaskManager taskService;
    private readonly LinkedInDbContext db;
    private readonly LinkedInState linkedInState;
    private readonly ILocalStorage storage;

    public LinkedInStateService(IServiceProvider services, LinkedInAutomaBrowserService browserService, LinkedInAutomaTaskManager taskService,
        LinkedInDbContext db, LinkedInState linkedInState, ILocalStorage storage) : base(services)
    {
        this.browserService = browserService;
        this.taskService = taskService;
        this.db = db;
        this.linkedInState = linkedInState;
        this.storage = storage;
    }
    /// <summary>
    /// Claims browser tasks and the Google people search task.
    /// </summary>
    protected override bool CanHandle(AutomaTask task)
    {
        return task is LinkedInAutomaBrowserTask
            || task is LinkedInSearchGooglePeopleTask;
    }

    protected override async Task StartAsync(CancellationToken cancellationToken)
    {
        // The base start runs before any loading.
        await base.StartAsync(cancellationToken);

        var settings = await storage.GetSettings();
        // Init runs first, so MaxDegreeOfParallelism and the parameter objects are read from
        // settings with no null sub-objects.
        settings.Init();
        // A limit of 1 runs Google people searches one at a time.
        this.taskService.SetMaxParallelism<LinkedInSearchGooglePeopleTask>(1);
        this.taskService.SetMaxParallelism<LinkedInAutomaBrowserTask>(settings.MaxDegreeOfParallelism);

        // The whole tables are read, with no filter.
        var accounts = await db.Accounts
            .ToListAsync();

        var groups = await db.AccountGroups
            .ToListAsync();

        var senders = await db.ImSenders.ToListAsync();
        var receivers = await db.ImReceivers.ToListAsync();

        linkedInState.Settings = settings;
        linkedInState.AccountGroups.AddRange(groups);
        // This must come before RestoreImSenders, which looks accounts up in the state.
        linkedInState.Accounts.AddRange(accounts);
        RestoreImSenders(linkedInState,senders);
        linkedInState.ImReceivers.AddRange(receivers);
        // A browser is registered for each account in the same list the state received.
        this.browserService.AddBrowser(accounts);


    }

    /// <summary>
    /// Each sender is matched to an account whose id equals the sender's own Id. A sender with no
    /// match is left out of the state but remains in the database. For example, with three senders
    /// of which one refers to a removed account, two are added.
    /// </summary>
    internal static void RestoreImSenders(LinkedInState state, List<AutomaImSender> senders)
    {
        foreach (var sender in senders)
        {
            var account = state.FindAccount(sender.Id);
            if (account != null)
            {
                sender.Account = account;
                state.ImSenders.Add(sender);
            }
        }
    }

}
