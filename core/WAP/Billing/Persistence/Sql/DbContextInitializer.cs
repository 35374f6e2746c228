/*
 * Runs database startup in a fixed order: a migration check first, then optional seeding, with the
 * outcome recorded in status properties. Initialize asks BillingDBMigrator whether migrations are
 * pending. An exception or an unapplied migration stops it with false and a message, and seeding
 * through BillingDBSeeder is reached only when nothing is pending. Success clears the message and
 * sets IsFullyInitialized.
 */
using System;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    class DbContextInitializer
    {
        /// <summary>
        /// Returns false in three cases: the migrator throws, migrations remain pending, or seeding
        /// throws, and each case sets InitializationErrorMessage. IsInitCalled is set first, so it
        /// reads true even after a failure.
        /// </summary>
        public bool Initialize(BillingDbContext context, bool isAutoMigrate, bool isSeedData)
        {
            IsInitCalled = true;
            bool isMigrationNeeded;
            int pendingMigrationswCount;
            try
            {
                isMigrationNeeded = BillingDBMigrator.MigrateDBIfApplicable(context, isAutoMigrate, out pendingMigrationswCount);
            }
            catch (Exception ex)
            {
                string statusMsg = string.Format("Error migrating DB with latest changes.\nException:\n{0}", ex);
                InitializationErrorMessage = statusMsg;
                context.WriteLog(LogSourceName, LogLevel.Error, statusMsg);
                return false;
            }
            if (isMigrationNeeded)
            {
                string statusMsg = string.Format("Cannot initialize DB. Found {0} Pending DB Migrations. Please apply them from U&B Admin Portal."
                    + " Or please contact SelbeLix Support team.", pendingMigrationswCount);
                // Only this path sets DoesDBRequireUpgrade to true. It is cleared once the
                // migrator reports nothing pending and is left unchanged when the migrator throws.
                DoesDBRequireUpgrade = true;
                InitializationErrorMessage = statusMsg;
                return false;
            }
            DoesDBRequireUpgrade = false;

            if (isSeedData)
            {
                try
                {
                    var seeder = new BillingDBSeeder(context);
                    seeder.SeedAndMigrateData();
                    context.WriteLog(LogSourceName, LogLevel.Debug, "Successfully seeded the DB.");
                }
                catch (Exception ex)
                {
                    string statusMsg = string.Format("Error seeding DB.\nError:\n{0}", ex);
                    InitializationErrorMessage = statusMsg;
                    context.WriteLog(LogSourceName, LogLevel.Error, statusMsg);
                    return false;
                }
            }

            InitializationErrorMessage = null;
            // Only ever set to true here, so a later failed call leaves an earlier true in place.
            this.IsFullyInitialized = true;
            return true;
        }

        public bool IsInitCalled { get; private set; }
        public bool IsFullyInitialized { get; private set; }
        public bool DoesDBRequireUpgrade { get; private set; }
        public string InitializationErrorMessage { get; private set; }

        public static readonly string LogSourceName = "BillingDbContext";
    }
}
