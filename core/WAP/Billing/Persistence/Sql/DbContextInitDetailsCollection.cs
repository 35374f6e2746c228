using System.Collections.Concurrent;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    /// <summary>
    /// One DbContextInitializer per database key, shared by every context on that database, so a
    /// database is migrated and seeded once per process.
    /// </summary>
    class DbContextInitDetailsCollection
    {
        private readonly ConcurrentDictionary<string, DbContextInitializer> _initDetails = new ConcurrentDictionary<string, DbContextInitializer>();

        public DbContextInitializer Get(string dbKey)
        {
            return _initDetails.GetOrAdd(dbKey ?? string.Empty, key => new DbContextInitializer());
        }
    }
}
