/*
 * Two maintenance commands run against the billing database named by the DefaultConnection
 * connection string in the exe config. One writes a month's daily usage as CSV bytes to a local
 * file. The other applies pending migrations and seed data after an optional confirmation prompt.
 * Both log the connection string with its password removed before touching the database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;

using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Api.Controllers;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.Billing.Tool
{
    public class UtilCommands : CommandLineBase
	{
        [CommandLine(Group = "Data")]
        public void ExportMonthUsageFromDb(int year, int month, string currencySymbol, string fileName = null)
        {
            // The existence check covers only a name passed in by the caller. A generated name, or
            // a name with .csv appended, is written by WriteAllBytes over any file already
            // present.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                Console.WriteLine("File: '" + fileName + "' already exists. Please try again with different name.");
                return;
            }
            BillingCyclePeriodInput period = new BillingCyclePeriodInput(year, month);
            period.IsIncludeAllSubscriptions = false;
            string connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ToString();
            // The builder only produces the text logged below; the context is opened with the
            // unmodified connectionString.
            var sqlConnBuilder = new SqlConnectionStringBuilder(connectionString);
            sqlConnBuilder.MultipleActiveResultSets = true;
            sqlConnBuilder.Remove("password");
            Log("Exporting from DB specified in exe.config file's DefaultConnection connection string.", ConsoleColor.White);
            Log("Connection String (without password): " + sqlConnBuilder, ConsoleColor.Yellow);

            using (var db = new BillingDbContext(connectionString))
            {
                var csvGenerator = new AdminOrTenantBillingHistoryGenerator(false, null);
                CsvDataOut data = csvGenerator.GetDailyUsageCsv(db, null, year, month, currencySymbol, true, false);
                if (fileName.IsNullOrEmpty())
                    fileName = data.FileName;
                // Contains matches .csv anywhere in the name, so 'june' becomes 'june.csv' while
                // 'june.csv.old' is kept as it is.
                if (!fileName.Contains(".csv"))
                    fileName += ".csv";
                File.WriteAllBytes(fileName, data.Data);
                Console.WriteLine($"Downloaded '{data.Data.Length}' bytes to file: '{fileName}'");
            }
        }

        [CommandLine(Group = "MigrateDatabaseToLatest")]
        public void MigrateDatabaseToLatest()
        {
            try
            {
                Log("Initiating DB Migration task...", ConsoleColor.White);
                // MigrateInternal contains no await, so its whole body runs before this call
                // returns, including the prompt and the migration. Wait then sees a finished task
                // and rethrows any stored exception wrapped in an AggregateException, which the
                // catch below logs.
                Task task = MigrateInternal();
                bool isSuccess = task.Wait(TimeSpan.FromMinutes(10));
            }
            catch (Exception ex)
            {
                string message = "Exception occured during migration. "
                    + "Please check the details below. Contact SelbeLix Support if unable to resolve.";
                Log(message, ConsoleColor.Red);
                Log("Exception:\n" + ex, ConsoleColor.White);
            }
        }

        async Task MigrateInternal()
        {
            string connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ToString();
            var sqlConnString = new SqlConnectionStringBuilder(connectionString);
            sqlConnString.Remove("password");

            Log("Going to migrate the DB specified in exe.config file's DefaultConnection connection string.", ConsoleColor.White);
            Log("Connection String (without password): " + sqlConnString, ConsoleColor.Yellow);
            if (!IsSkipPrompts)
            {
                PressEnterToContinue("Press enter to continue. Ctrl + C to abort.", ConsoleColor.Gray);
            }

            using (var db = new BillingDbContext(connectionString))
            {
                // Initialize reports failure through its return value and
                // InitializationErrorMessage. The failure is turned into an ApplicationException
                // so that the caller's catch logs it with the message.
                bool isSuccess = db.Initialize(isAutoMigrate: true, isSeedData: true);
                if (!isSuccess)
                {
                    string format = "Applying DB Migrations or Seeding failed. Check EventLog for additional message.\n"
                        + "Error message reported:\n{0}";
                    string message = string.Format(format, db.InitializationErrorMessage);

                    throw new ApplicationException(message);
                }

                Log("DB Migration succeeded!", ConsoleColor.Green);
            }
        }
    }
}
