/*
 * Exposes billing administration actions as console commands, one per method, grouped by their
 * CommandLine attribute. Three commands build an admin or tenant API client from the inherited
 * ApiEndpoint, Username and Password. They block on its call and print the returned subscriptions,
 * tenant overview or enabled product features. The co-admin command instead reads app settings
 * from the billing database, initialises the shared WAPAdminHelper from them and asks it for the
 * admin subscription. The tenant and co-admin commands print failures in red rather than throwing
 * them; the subscription listing has no catch.
 */
using SelbeLix.Billing;
using SelbeLix.Billing.Contracts;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.Billing.Tool
{

    /// <summary>
    /// Takes ApiEndpoint, Username and Password from BillingApiCommands and declares no fields of
    /// its own, so each command builds what it needs when it runs.
    /// </summary>
    public class BillingApiSubscriptionCommands: BillingApiCommands
    {
        [CommandLine(Group = "Admin Subscriptions")]
        public void GetSubscriptions()
        {
            SelbeLixBillingAdminClient selbeLixBillingAdminClient = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            // Result blocks until the list arrives; with no catch in this method, an API failure
            // reaches the caller wrapped in an AggregateException.
            IEnumerable<SelbeLix.WAP.Billing.Common.Contracts.WapSubscription> subscriptions = selbeLixBillingAdminClient.ListSubscriptionsAync().Result;

            foreach(SelbeLix.WAP.Billing.Common.Contracts.WapSubscription subscription in subscriptions)
            {
                Console.WriteLine("Subscription Name: '" + subscription.SubscriptionName + "'");
                Console.WriteLine("Subscription Id: '" + subscription.SubscriptionId + "'");
                Console.WriteLine("Admin Id: '" + subscription.AdminId + "'");
                Console.WriteLine(string.Format("State: '{0}'", subscription.State));
                Console.WriteLine("--------------------------------------------------\r\n");
            }
        }

        [CommandLine(Group = "Tenant Subscription")]
        public void ListOverview(string subscriptionId, string tenantUserid)
        {
            // The client is built with tenantUserid set to null; the tenant user id from the
            // command line is passed to the call instead.
            SelbeLix.WAP.Billing.ApiClient.SelbeLixBillingTenantClient selbeLixBillingTenantClient = new SelbeLix.WAP.Billing.ApiClient.SelbeLixBillingTenantClient(new Uri(ApiEndpoint), Username, Password, tenantUserid: null);
            try
            {
                SelbeLix.WAP.Billing.Common.DataContracts.BillingUsageSummaryListOut  overview = selbeLixBillingTenantClient.ListOverviewAsync(subscriptionId, tenantUserid).Result;
                Console.WriteLine("Overview: " + overview.TenantOverviewTileText);
                // The null-conditional prints a blank count instead of throwing when Subscriptions
                // is null.
                Console.WriteLine(string.Format("Total Subscriptions: {0}", overview.Subscriptions?.Count));
                foreach(SelbeLix.WAP.Billing.Common.DataContracts.BillingSubscriptionUsageSummary subscription in overview.Subscriptions)
                {
                    Console.WriteLine("Admin User: " + subscription.AccountAdminEmailId);
                    Console.WriteLine("Billing Period: " + subscription.BillingPeriodString);
                    Console.WriteLine(string.Format("Billable Cost: {0}", subscription.BillableCostOnUI));
                }
            }
            catch(Exception ex)
            {
                // Any failure ends here, including an API error that Result rethrows as an
                // AggregateException; the colour is reset afterwards so later output is not red.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("ERROR Talking to: '"+ApiEndpoint+"'");
                Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                Console.WriteLine(string.Format("ERROR Full: {0}", ex));
                Console.ResetColor();

            }
        }

        [CommandLine(Group = "Tenant Subscription")]
        public void GetEnabledFeatures(string subscriptionId, string tenantUserid)
        {
            SelbeLixBillingTenantClient selbeLixBillingTenantClient = new SelbeLixBillingTenantClient(new Uri(ApiEndpoint), Username, Password, tenantUserid: null);
            try
            {
                // This client call returns ProductFeatures directly rather than a Task, so there
                // is no Result to block on.
                SelbeLix.WAP.Billing.Common.License.ProductFeatures productFeatures = selbeLixBillingTenantClient.GetEnabledFeatures(subscriptionId, tenantUserid);
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("ProductId: " + productFeatures.ProductId + System.Environment.NewLine + "Name: " + productFeatures.ProductName + System.Environment.NewLine + "Edition: " + productFeatures.ProductEdition
                    + System.Environment.NewLine + "Version: " + productFeatures.LicensedVersion);
                Console.ResetColor();

                Console.WriteLine("---------------------------------------------------------------");
                foreach (var eFeatures in productFeatures.EnabledFeatures)
                {

                    Console.WriteLine("\r\n\t Feature: " + eFeatures.Name);
                    // When License is null, the null-conditionals print an empty license type and
                    // expiry.
                    Console.WriteLine(string.Format("\t\t License: {0} {1}", eFeatures.License?.LicenseType, eFeatures.License?.Expiration));
                    // A feature with no quotas prints neither quota lines nor the asterisk
                    // separator.
                    if(eFeatures.Quotas == null)
                    {}	
                    else
                    {
                        foreach (var quota in eFeatures.Quotas)
                        {
                            Console.WriteLine(string.Format("\t\t\t Quota: {0} = {1}", quota.Name, quota.Value));
                        }
                        Console.WriteLine("\t**************************************************");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("ERROR Talking to: '" + ApiEndpoint + "'");
                Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                Console.WriteLine(string.Format("ERROR Full: {0}", ex));
                Console.ResetColor();

            }
        }

        [CommandLine(Group = "Tenant Subscription")]
        public void GetCoAdminsForSubscription(string subscriptionId)
        {
            try
            {
                // This command does not call the billing API: it reads the DefaultConnection
                // database setting from the web config and works from the settings stored there,
                // and ApiEndpoint appears only in the outer error message.
                var databaseSetting = PersistenceFactoryForBillingAgent.GetDatabaseSettingFromWebConfig("DefaultConnection");
                using (BillingDbContext dbContext = new BillingDbContext(databaseSetting))
                {
                    var allSettingsInDB = dbContext.GetAppSettings().ToList();
                    // All app settings are loaded into a list first, then wrapped in a reader so
                    // CoreSettings can take its values from them.
                    var settingsReader = new SelbeLix.Billing.WAP.Settings.SettingsReader(allSettingsInDB);
                    CoreSettings coreSettings = new CoreSettings(settingsReader);

                    try
                    {
                        // An initialisation error is printed but does not stop the fetch below,
                        // whose own catch reports any later failure.
                        WAPAdminHelper.InitWAPHelper(coreSettings);

                    }
                    catch (Exception ex)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                        Console.WriteLine(string.Format("ERROR Full: {0}", ex));
                    }

                    try
                    {
                        Task<AdminSubscription> subscriptionFetch = WAPAdminHelper.GetWAPHelper().GetAdminSubscription(subscriptionId);

                        // Waits at most five minutes; the status check below then catches a fault
                        // or cancellation.
                        subscriptionFetch.Wait(TimeSpan.FromMinutes(5));

                        // A faulted task's exception is printed here. Reading Result on the next
                        // line then rethrows it as an AggregateException into the catch below.
                        if(subscriptionFetch.Status != TaskStatus.RanToCompletion)
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine(string.Format("ERROR Full: {0}", subscriptionFetch.Exception));
                        }

                        var subscription = subscriptionFetch.Result;
                        if(subscription != null)
                        {
                            // CoAdminNames is serialised as a collection, so the JSON output lists
                            // each name.
                            Console.WriteLine("Co-Admin(s): " + JsonConvert.SerializeObject(subscription.CoAdminNames));
                        }
                        else
                        {
                            Console.WriteLine("Fetching Subscription in WAP returned null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(string.Format("ERROR Full: {0}", ex));
                    }
                    
                }

                // Resets the colour that the inner catch blocks leave red.
                Console.ResetColor();
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("ERROR Talking to: '" + ApiEndpoint + "'");
                Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                Console.WriteLine(string.Format("ERROR Full: {0}", ex));
                Console.ResetColor();
            }
        }
    }
}
