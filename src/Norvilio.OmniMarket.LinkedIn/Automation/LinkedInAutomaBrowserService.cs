/*
 * Browser service for LinkedIn accounts. The constructor hands every dependency to the base class.
 * The only override changes how an account is recognized as already stored.
 */
using Norvilio.Automation;
using Norvilio.OmniMarket.Automation;
using Norvilio.OmniMarket.States;
using Lantern.AsService;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SourceGeneration.ActionDispatcher;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class LinkedInAutomaBrowserService : AutomaBrowserService<LinkedInAccount, LinkedInDbContext>
{
    public LinkedInAutomaBrowserService(
    LinkedInBrowserEnvOptions envOptions,
    LinkedInState state,
    IDbContextFactory<LinkedInDbContext> dbFactory,
    IActionDispatcher dispatcher,
    IAutomaProxyProvider proxyService,
    IBrowserSimulatorManager browserManager,
    IServiceProvider serviceProvider
    ) : base(envOptions, state, dbFactory, dispatcher, proxyService, browserManager, serviceProvider)
    {
    }


    /// <summary>
    /// Duplicates are matched on UserName. An account with a null or empty user name never counts
    /// as existing, so two such accounts are never matched against each other.
    /// </summary>
    protected override Task<bool> ExistAsync(LinkedInDbContext db,LinkedInAccount account)
    {
        if(string.IsNullOrEmpty(account.UserName))return Task.FromResult(false);
        return db.Accounts.AnyAsync(x => x.UserName == account.UserName);
    }

}
