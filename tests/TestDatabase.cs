using GALREVAN.Communication.DB;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace GALREVAN.Communication.Business.Tests
{
    /// <summary>
    /// The tests' own database on the COMMUNICATION_DB server, created once per run.
    /// </summary>
    public static class TestDatabase
    {
        private static readonly Lazy<DbContextOptions<CommunicationDbContext>> _options = new(() =>
        {
            var connectionString = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("COMMUNICATION_DB")
                ?? "Host=localhost;Username=postgres;Password=postgres") { Database = "communication_tests" };
            var options = new DbContextOptionsBuilder<CommunicationDbContext>().UseNpgsql(connectionString.ConnectionString).Options;
            using var dbContext = new CommunicationDbContext(options);
            dbContext.Database.EnsureDeleted();
            dbContext.Database.EnsureCreated();
            return options;
        });

        /// <summary>
        /// A new DbContext for one unit of work.
        /// </summary>
        public static CommunicationDbContext NewContext() => new CommunicationDbContext(_options.Value);
    }
}
