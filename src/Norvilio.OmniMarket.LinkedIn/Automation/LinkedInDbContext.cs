/*
 * EF Core context for LinkedIn. It adds sets for collected people, companies and people found
 * through Google, and declares Id as the key of every entity it maps.
 */
using Norvilio.OmniMarket.Stores;
using Microsoft.EntityFrameworkCore;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

internal class LinkedInDbContext:AutomaDbContext<LinkedInAccount>
{
    public LinkedInDbContext(DbContextOptions<LinkedInDbContext> options):base(options)
    {
        
    }

    
    
    /// <summary>
    /// Each collected data set below is keyed by Id in OnModelCreating.
    /// </summary>
    public DbSet<LinkedInDataPeople> SearchPeoples { get; set; }
    public DbSet<LinkedInDataCompany> SearchCompanies { get; set; }
    public DbSet<LinkedInDataSearchGooglePeople> SearchGooglePeoples { get; set; }




    /// <summary>
    /// base.OnModelCreating is not called. Keys are declared here for the shared account group, IM,
    /// task and account entities as well as for the LinkedIn data entities.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<AutomaAccountGroup>(entity =>
        {
            entity.HasKey(x => x.Id);
        });

        modelBuilder.Entity<AutomaImSender>(entity =>
        {
            entity.HasKey(x => x.Id);
        });

        modelBuilder.Entity<AutomaImReceiver>(entity =>
        {
            entity.HasKey(x => x.Id);
        });
        modelBuilder.Entity<AutomaImMessage>(entity =>
        {
            entity.HasKey(x => x.Id);
        });

        modelBuilder.Entity<AutomaTaskInfo>(entity =>
        {
            entity.HasKey(x => x.Id);
        });


        modelBuilder.Entity<LinkedInAccount>(entity =>
        {
            entity.HasKey(x => x.Id);
        });

        modelBuilder.Entity<LinkedInDataPeople>(entity =>
        {
            entity.HasKey(x => x.Id);
        });

        modelBuilder.Entity<LinkedInDataCompany>(entity =>
        {
            entity.HasKey(x => x.Id);
        });

        modelBuilder.Entity<LinkedInDataSearchGooglePeople>(entity =>
        {
            entity.HasKey(x => x.Id);
        });
    }
}
