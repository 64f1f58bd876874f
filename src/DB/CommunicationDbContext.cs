using GALREVAN.Communication.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Communication.DB
{
    /// <summary>
    /// Comments, reactions and ratings; the schema is this model, created with Database.EnsureCreated().
    /// </summary>
    public class CommunicationDbContext : DbContext
    {
        /// <summary>
        /// Ratings are saved with DateTime.Now and the rest with DateTime.UtcNow: both are stored as given.
        /// </summary>
        static CommunicationDbContext()
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public CommunicationDbContext(DbContextOptions<CommunicationDbContext> options) : base(options)
        {
        }

        public DbSet<Comment> Comments { get; set; }

        public DbSet<Reaction> Reactions { get; set; }

        public DbSet<RateDetailEntity> RateDetails { get; set; }

        public DbSet<RateSummaryEntity> RateSummary { get; set; }
    }
}
