/*
 * Creates a WHMCS client for each billing admin id in the WAP database that has no matching WHMCS
 * client email. The public command opens the database context and blocks on the async worker. The
 * worker groups subscriptions by admin id, reads the WHMCS address and credentials from the
 * database's WHMCS app settings, and fetches the existing clients. It then creates the missing
 * ones one by one. Each outcome goes into one of two lists that the worker shares with the
 * creation helper, and these lists feed the closing summary.
 */
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.Billing.Tool
{
    public class UserMigrationFromWAPToWHMCS : CommandLineBase
    {
        [CommandLine(Group = "MigrateUsers")]
        public void MigrateUsersFromWAPToWHMCS()
        {
            // Failures are logged rather than propagated, including those rethrown by Wait wrapped
            // in an AggregateException. ReadKey still runs after a failure, so the console stays
            // open until a key is pressed.
            try
            {
                var wapConnectionString = SelbeLix.WAP.Billing.Persistence.Sql.PersistenceFactoryForBillingAgent
                    .GetDatabaseSettingFromWebConfig("DefaultConnection");
                using (var db = new BillingDbContext(wapConnectionString))
                {
                    Task task = MigrateInternal(db);
                    task.Wait();
                }
            }
            catch (Exception ex)
            {
                Log("Exception occured during migration. Please check the details below. Contact SelbeLix Support if unable to resolve.", ConsoleColor.Red);
                Log("Exception:\n" + ex, ConsoleColor.White);
            }
            Console.ReadKey();
        }

        async Task MigrateInternal(BillingDbContext db)
        {
            var defaultPassword = ConfigurationManager.AppSettings["WHMCSMigration.NewUserPassword"];

            // Maps each distinct AdminId to the distinct names of its subscriptions. For rows (a,
            // S1), (a, S1), (b, S2) the result is {a: [S1], b: [S2]}, so the count logged below is
            // 2: one per admin id, not one per subscription.
            var tenantDetails = db.Subscriptions.GroupBy(x => x.AdminId)
                .ToDictionary(x => x.Key, x => x.Select(y => y.SubscriptionName).Distinct().ToList());

            int totalBillableUsersInWAP = tenantDetails.Count;
            Log("Total number of Billable users: " + totalBillableUsersInWAP, ConsoleColor.White);

            var whmcsSettings = db.GetAppSettings("WHMCS").ToList();
            // First throws when the Url, UserName or Password key is absent, which ends the run
            // before any client is created.
            var whmcsUrl = whmcsSettings.First(x => x.Key == "Url");
            var whmcsUserName = whmcsSettings.First(x => x.Key == "UserName");
            var whmcsPassword = whmcsSettings.First(x => x.Key == "Password");

            var whmcsApi = new WHMCSRestClient(new Uri(whmcsUrl.Value), whmcsUserName.Value, whmcsPassword.Value);

            List<string> usersMigrated = new List<string>();
            List<string> failedUsersList = new List<string>();

            //check existing clients
            Log("Fetching Clients list from WHMCS: " + whmcsUrl.Value, ConsoleColor.White);
            Client[] existingClients = await whmcsApi.GetClientsAsync();
            Log("Total Clients in WHMCS: " + existingClients.Length, ConsoleColor.White);
            List<string> existingClientsEmails = existingClients.Select(x => x.Email).ToList();
            // Except uses default ordinal, case-sensitive string equality and yields distinct
            // keys, so an admin id that differs from a WHMCS email only in letter case counts as
            // new.
            List<string> newClientsEmails = tenantDetails.Keys.Except(existingClientsEmails).ToList();
            Log("Number of new Clients found in WAP: " + newClientsEmails.Count, ConsoleColor.White);
            // Each creation is awaited before the next email is sent, so clients are added one at
            // a time.
            foreach(var tenantEmail in newClientsEmails)
            {
                //add user to whmcs and map products
                string clientId = await CreateUserInWHMCS(tenantEmail, whmcsApi, usersMigrated, failedUsersList, defaultPassword);
                MapTenantProducts(tenantDetails, tenantEmail);
            }

            int totalMigratedUsers = usersMigrated.Count;
            int numberOfFailedUsers = failedUsersList.Count;

            Log("Number of users migrated: " + totalMigratedUsers, ConsoleColor.White);
            Log("Number of users failed to migrate: " + numberOfFailedUsers, ConsoleColor.White);
            Log("Users migrated:", ConsoleColor.White);
            if (usersMigrated.Count > 0)
                usersMigrated.ForEach(s => Log(s, ConsoleColor.White));
            Log("Users failed to migrate:", ConsoleColor.White);
            if (failedUsersList.Count > 0)
                failedUsersList.ForEach(s => Log(s, ConsoleColor.White));
        }

        async Task<string> CreateUserInWHMCS(string emailId,
            WHMCSRestClient whmcsClient,
            List<string> usersMigratedToWHMCS,
            List<string> failedUsersList,
            string defaultPassword)
        {
            // A null or empty id is treated as failure, and the email goes into exactly one of the
            // two shared lists. An exception from this call is not caught here and ends the whole
            // run through the outer catch.
            string clientId = await whmcsClient.AddClientAsync(emailId);
            if (string.IsNullOrEmpty(clientId))
            {
                string message = string.Format("User '{0}' failed to migrate.", emailId);
                Log(message, ConsoleColor.Red);
                failedUsersList.Add(emailId);
            }
            else
            {
                string message = string.Format("User '{0}' migrated to WHMCS.", emailId);
                usersMigratedToWHMCS.Add(emailId);
                Log(message, ConsoleColor.Green);
            }
            return clientId;
        }

        static void MapTenantProducts(Dictionary<string,List<string>> tenantDetails,
            string tenantEmail)
        {
        }

        /// <summary>
        /// Uses the current culture's casing rules, so the result can depend on the machine's
        /// culture settings.
        /// </summary>
        static bool EqualsIgnoreCase(string a, string b) {
            return string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
