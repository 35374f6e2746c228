/*
 * Checks the billing database for pending Entity Framework migrations and applies them when
 * allowed. MigrateDBIfApplicable builds a migrations configuration that targets the context's own
 * connection string, with a command timeout read from app settings. It then asks a DbMigrator for
 * the pending list and returns true only when migrations remain unapplied, passing their count
 * out. Each step is logged through the context's WriteLog.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Migrations;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    class BillingDBMigrator
    {
        /// <summary>
        /// Returns true with the pending count when migrations exist and autoMigrate is false.
        /// Returns false with a count of zero when nothing is pending or when the migrations were
        /// auto-applied. A failure while listing pending migrations is logged and rethrown to the
        /// caller.
        /// </summary>
        public static bool MigrateDBIfApplicable(BillingDbContext context, bool autoMigrate, out int pendingMigrationsCountOut)
        {
            Migrations.Configuration migrationManager = GetMigratorConfig(context);

            var migrator = new DbMigrator(migrationManager);
            List<string> pendingMigrations = new List<string>();
            try
            {
                pendingMigrations = migrator.GetPendingMigrations().ToList();
            }
            catch (Exception ex)
            {
                context.WriteLog(BillingDbContext.LogSourceName, LogLevel.Error, string.Format("BillingDBMigrator: Error Getting Pending Migrations/n Exception: /n{0}", ex));
                throw ex;
            }
            int pendingMigrationsCount = pendingMigrations.Count;
            if (pendingMigrationsCount > 0)
            {
                string logMessage = "BillingDBMigrator: Database - Found {0} Pending Migrations:\n{1}";
                context.WriteLog(BillingDbContext.LogSourceName, LogLevel.Info, logMessage,
                    pendingMigrationsCount, string.Join(", ", pendingMigrations));
                if (autoMigrate)
                {
                    context.WriteLog(BillingDbContext.LogSourceName, LogLevel.Info, "BillingDBMigrator: Auto Applying {0} Pending DB migrations." ,pendingMigrationsCount);
                    try
                    {
                        // An exception from Update is logged and not propagated, so execution
                        // still reaches the success log, reports zero pending and returns false.
                        migrator.Update();
                    }
                    catch (Exception ex)
                    {
                        context.WriteLog(BillingDbContext.LogSourceName, LogLevel.Error, string.Format("BillingDBMigrator: Error updating DB.\nException: {0}", ex));
                    }
                    context.WriteLog(BillingDbContext.LogSourceName, LogLevel.Info, "Successfully configured DB with latest migrations.");
                    pendingMigrationsCountOut = 0;
                    return false;
                }
                pendingMigrationsCountOut = pendingMigrationsCount;
                return true;
            }
            pendingMigrationsCountOut = 0;
            migrationManager.MarkDBAsCurrentVersion(context);
            return false;
        }

        private static Migrations.Configuration GetMigratorConfig(BillingDbContext context)
        {
            // Targets the same connection string the context already uses, with the SQL Server
            // client provider name.
            DbConnectionInfo dbInfo = new DbConnectionInfo(context.Database.Connection.ConnectionString, "System.Data.SqlClient");
            return new Migrations.Configuration() {
                TargetDatabase = dbInfo,
                CommandTimeout = GetMigrationTimeoutSeconds()
            };
        }

        /// <summary>
        /// Starts at 300 seconds (5 × 60). DbCommandTimeoutSeconds overrides it, then
        /// DbMigrationsTimeoutSeconds overrides that, so the migrations setting wins when both are
        /// set. A non-empty value that fails to parse, such as "abc", sets the timeout to 0 because
        /// int.TryParse zeroes its out argument on failure.
        /// </summary>
        private static int GetMigrationTimeoutSeconds()
        {
            int timeoutSeconds = 5 * 60;//5 Mins

            var dbCmdTimeoutSettingValue = ConfigurationManager.AppSettings["DbCommandTimeoutSeconds"];
            if(!string.IsNullOrEmpty(dbCmdTimeoutSettingValue))
                int.TryParse(dbCmdTimeoutSettingValue, out timeoutSeconds);

            var dbMigrationsTimeoutSettingValue = ConfigurationManager.AppSettings["DbMigrationsTimeoutSeconds"];
            if (!string.IsNullOrEmpty(dbMigrationsTimeoutSettingValue))
                int.TryParse(dbMigrationsTimeoutSettingValue, out timeoutSeconds);

            return timeoutSeconds;
        }
    }
}
