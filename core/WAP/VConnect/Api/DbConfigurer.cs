/*
 * Applies Entity Framework migrations to a SQL Server database described by a DatabaseSetting and
 * records the outcome on a ConfigSetting in the config data store. UpdateAndConfigureDb resolves
 * the password, checks the settings with a live connection, and then forces UpdateDefaultDB.
 * UpdateDefaultDB builds the connection string, runs pending migrations, and saves either the new
 * settings or the error text. Both paths rethrow failures as exceptions after logging.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Migrations;

namespace SelbeLix.WAP.VConnect.Api
{
    public class DbConfigurer
    {
        /// <summary>
        /// A blank password, or one starting with "****" such as "********", is replaced by the
        /// stored one. If no DbSetting is stored, it becomes an empty string.
        /// </summary>
        public static void UpdateAndConfigureDb(ConfigSetting defaultConfigSetting, DatabaseSetting dbSetting)
        {
            var storedDbSettings = defaultConfigSetting.DbSetting;

            string password = String.Empty;
            if (storedDbSettings != null)
            {
                password = storedDbSettings.Password;
            }

            if (string.IsNullOrEmpty(dbSetting.Password) || dbSetting.Password.StartsWith("****"))
            {
                dbSetting.Password = password;
            }

            string exceptionMessage;
            // Validation opens a real connection, so bad credentials or an unreachable server stop
            // here and nothing is migrated or saved.
            if (!IsValidDbSetting(dbSetting, out exceptionMessage))
            {
                throw new SelbeLixOpError("Invalid Database Settings. Error: " + exceptionMessage);
            }

            // Forcing the update means the settings are migrated and saved even when no migrations
            // are pending.
            UpdateDefaultDB(dbSetting, defaultConfigSetting, true);
        }

        public static void UpdateDefaultDB(DatabaseSetting dbSetting, ConfigSetting defaultConfigSetting = null, bool isForceUpdateDbSettings = false)
        {
            EventLogLogger.LogInfo("{0} - Upgrading DB schema (if not up-to-date)...", VConnectConstants.AppName);
            string connectionString = null;
            try
            {
                connectionString = ConfigSetting.CreateConnectionString(dbSetting);
            }
            catch (Exception exception)
            {
                var errorMessage = string.Format("{0} - Database - Exception constructing connection string.\nError message:\n{1}", VConnectConstants.AppName, exception.Message);
                EventLogLogger.LogWarning(string.Format("{0}\nException:\n{1}", errorMessage, exception));
                throw new SelbeLixOpError(errorMessage);
            }

            // A null or empty connection string is rejected before any migrator is built.
            if (string.IsNullOrEmpty(connectionString))
            {
                var errorMessage = string.Format("{0} - Database - Found empty connection string. Please configure db using WAP Admin Portal.", VConnectConstants.AppName);
                EventLogLogger.LogWarning(errorMessage);
                throw new SelbeLixOpError(errorMessage);
            }

            try
            {
                // Null initializers turn off Entity Framework's own database creation for these
                // context types, leaving schema changes to the DbMigrator below.
                Database.SetInitializer<VConnectDataContext>(null);
                Database.SetInitializer<DbContext>(null);

                var configuration = new Configuration();
                // The migrator targets the built connection string with the SqlClient provider
                // instead of any connection named in the app config.
                configuration.TargetDatabase = new DbConnectionInfo(connectionString, "System.Data.SqlClient");

                Database.SetInitializer<VConnectDataContext>(null);
                Database.SetInitializer<DbContext>(null);
                var dbMigrator = new DbMigrator(configuration);

                Database.SetInitializer<VConnectDataContext>(null);
                Database.SetInitializer<DbContext>(null);

                var pendingMigrations = dbMigrator.GetPendingMigrations();
                int migrationsCount = pendingMigrations.Count();

                bool isDBUpdated = false;
                // When forced with zero pending migrations, Update still runs and the log reports
                // applying 0 migrations.
                if (migrationsCount > 0 || isForceUpdateDbSettings)
                {
                    EventLogLogger.LogInfo("{0} - Database - Found Pending Migrations. Applying {1} migrations...", VConnectConstants.AppName, migrationsCount);
                    dbMigrator.Update();
                    isDBUpdated = true;
                    EventLogLogger.LogInfo("{0} - Successfully configured DB with latest settings.", VConnectConstants.AppName);
                }

                if (isDBUpdated)
                {
                    EventLogLogger.LogInfo("{0} - Saving DBSettings to Config Data Store...this will result in IIS recycling the app.", VConnectConstants.AppName);
                    // With no ConfigSetting passed, the schema is updated but nothing is written
                    // to the store.
                    if (defaultConfigSetting != null)
                    {
                        defaultConfigSetting.DbConfigUpdatedTime = DateTime.UtcNow;
                        defaultConfigSetting.DbConfigErrorMessage = String.Empty;
                        defaultConfigSetting.DbSetting = dbSetting;

                        ConfigSettingDataStore.Data.AddOrUpdate(defaultConfigSetting);
                    }
                }
            }
            catch (Exception exception)
            {
                // The message lists server, database and user name but not the password.
                var errorMessage = string.Format("{0} - Exception while configuring VConnect DB.\nDB Settings provided by admin:\nDB Server: {1}\nDB Name: {2}\nUsername: {3}\nException:\n{4}", VConnectConstants.AppName, dbSetting.ServerName, dbSetting.DatabaseName, dbSetting.UserName, exception);
                EventLogLogger.LogError(errorMessage);
                if (defaultConfigSetting != null)
                {
                    // Stores the error only when it differs from the one already recorded, so a
                    // repeated identical failure does not rewrite the store.
                    if (string.IsNullOrEmpty(defaultConfigSetting.DbConfigErrorMessage) || defaultConfigSetting.DbConfigErrorMessage != errorMessage)
                    {
                        defaultConfigSetting.DbConfigUpdatedTime = DateTime.UtcNow;
                        defaultConfigSetting.DbConfigErrorMessage = errorMessage;

                        ConfigSettingDataStore.Data.AddOrUpdate(defaultConfigSetting);
                    }
                }

                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
            finally
            {
                // Runs after both success and failure, including the rethrow path.
                if (defaultConfigSetting != null)
                {
                    defaultConfigSetting.ResetAdditionalSettings();
                }
            }
        }

        /// <summary>
        /// Returns false for a null setting or a null server or database name without trying to
        /// connect; otherwise it defers to the overload that connects.
        /// </summary>
        public static bool IsValidDbSetting(DatabaseSetting dbSetting)
        {
            string exceptionMessage = null;
            if (dbSetting == null || dbSetting.DatabaseName == null || dbSetting.ServerName == null)
            {
                return false;
            }
            return IsValidDbSetting(dbSetting, out exceptionMessage);
        }

        /// <summary>
        /// Any exception, including one from building the connection string, yields false. The
        /// message is the outer exception's text plus a space and the inner exception's text when
        /// present.
        /// </summary>
        public static bool IsValidDbSetting(DatabaseSetting dbSetting, out string exceptionMessage)
        {
            exceptionMessage = null;
            try
            {
                var connectionString = ConfigSetting.CreateConnectionString(dbSetting);
                // The using block disposes the connection whether the query returns or throws.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    var command = new SqlCommand("select GetDate()", connection);
                    command.ExecuteScalar();
                    return true;
                }
            }
            catch (Exception ex)
            {
                var exp = ex.Message;
                if (ex.InnerException != null)
                {
                    exp = exp + " " + ex.InnerException.Message;
                }

                exceptionMessage = exp;
                return false;
            }
        }

    }
}
