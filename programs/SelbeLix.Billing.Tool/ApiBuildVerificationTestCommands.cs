using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using NUnit.Framework;

namespace SelbeLix.Billing.Tool
{
    using System.Reflection;

    using Newtonsoft.Json;
    using System.Web;
    using System.Web.SessionState;


    /// <summary>
    /// Class to run Build Verification Test for billing APIs
    /// </summary>
    public class ApiBuildVerificationTestCommands : CommandLineBase
    {
        /// <summary>
        /// The File path
        /// </summary>
        private static string _logFilePath;

        /// <summary>
        /// The API endpoint
        /// </summary>
        /// <value>
        /// The API endpoint.
        /// </value>
        [CommandLineSwitch]
        public string ApiEndpoint { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        [CommandLineSwitch]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [CommandLineSwitch]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the month.
        /// </summary>
        /// <value>
        /// The month.
        /// </value>
        [CommandLineSwitch]
        public int Month { get; set; }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>
        /// The year.
        /// </value>
        [CommandLineSwitch]
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets the SubscriptionId.
        /// </summary>
        /// <value>
        /// The SubscriptionId.
        /// </value>
        [CommandLineSwitch]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Tenant user passed to every tenant call; ListBillingHistoryForTenant reads this property
        /// directly rather than taking it as a parameter.
        /// </summary>
        [CommandLineSwitch]
        public string UserId { get; set; }

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <value>
        /// The log file path.
        /// </value>
        private string LogFilePath
        {
            get
            {
                // Computed once per process and cached in a static field, so every LogResult and
                // LogError call in one run appends to the same file even if the clock moves on.
                if (_logFilePath == null)
                {
                    var logLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // The name uses a 12-hour clock with an AM/PM designator, for example
                    // "VerifyBuild_05-03-2024_02-07-09PM.txt"; without "tt", morning and afternoon
                    // runs at the same clock time would share a file.
                    _logFilePath = logLocation + string.Format("\\VerifyBuild_{0:dd-MM-yyyy_hh-mm-sstt}.txt", DateTime.Now);
                }

                return _logFilePath;
            }

        }

        /// <summary>
        /// Verifies the build.
        /// </summary>
        [CommandLine(Group = "Build Verification")]
        public void VerifyBuild()
        {
            // Admin checks run before tenant checks; each check catches its own exceptions, so a
            // failure in one never stops the rest.
            this.ExecuteBVTForAdmin();
            this.ExecuteBVTForTenant(this.SubscriptionId, this.UserId);
        }

        /// <summary>
        /// Executes the BVT for admin.
        /// </summary>
        private void ExecuteBVTForAdmin()
        {

            Console.WriteLine("\n #################### Billing Admin APIs ##################### ");

            this.GetDashboardBillingData();

            //// Admin - GetEnabledFeatures
            this.GetEnabledFeaturesForAdmin();

            //// Admin - GetDashboardDailyCostSummary 
            this.GetDashboardDailyCostSummary();

            //// Admin - GetBillingHistoryForAdmin
            this.GetBillingHistoryForAdmin(this.Month, this.Year);

            //// Admin -ListInvoiceCycles
            this.GetInvoiceCycles();

            //// Admin - ListBillingCycles 
            this.GetBillingCycles();

            //// Admin - ListPricingProfile 
            this.GetPricingProfiles();

            //// Admin - ListBillingInvoices
            this.GetListInvoices(DateTime.Today.AddMonths(-1));

            //// Admin - GetUsageAggregationStatus
            this.GetUsageAggregationStatus();

            //// Admin - GetBillingsettings
            this.GetBillingsettings();

            Console.WriteLine("################################################################# ");

        }

        /// <summary>
        /// Executes the BVT for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userId">The user identifier.</param>
        private void ExecuteBVTForTenant(string subscriptionId, string userId)
        {
            Console.WriteLine("\n #################### Billing Tenant APIs ##################### ");

            // Tenant - ListBillingHistory 
            this.ListBillingHistoryForTenant(subscriptionId, this.Month, this.Year);

            // Tenant - ListOverview 
            this.ListOverviewForTenant(subscriptionId, userId);

            // Tenant - ListBillingCycles
            this.GetBillingCyclesForTenant(subscriptionId, userId);

            // Tenant - GetUsageBillingHistory
            this.GetUsageBillingHistoryForTenant(subscriptionId, userId, this.Month, this.Year);

            // Tenant - ListInvoices 
            this.ListInvoiceForTenant(subscriptionId, userId);

            // Tenant - ListNotificationRules 
            this.ListRulesForTenant(subscriptionId, userId);

            Console.WriteLine("################################################################# ");
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="title">The title.</param>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        private T GetResponse<T>(string title, System.Threading.Tasks.Task<T> task)
        {
            // Blocks on the task; a faulted task rethrows as AggregateException, so ErrorMessage
            // shows the wrapper's message rather than the inner one.
            var obj = task.Result;
            // The response is logged before the null assert, so a null result still leaves a log
            // entry ahead of the failure.
            this.LogResult(title, obj);
            // A null result throws an NUnit AssertionException, which the InternalExecuteBVT catch
            // reports as Failed.
            Assert.IsNotNull(obj);
            // Only collection results get a message here; single objects print nothing unless the
            // caller reports one itself.
            if (typeof(T).GetInterface("ICollection") != null)
            {
                // Uses the non-generic ICollection, so Count works whatever the element type is.
                if ((obj as ICollection).Count > 0)
                {
                    this.SuccessMessage(title);
                }
                else
                {
                    // An empty collection means the call worked but returned no data, which is
                    // reported as partial rather than failed.
                    this.WarningMessage(title + "- Partial - API returned success but no data available" );

                }
            }

            return obj;
        }

        /// <summary>
        /// Internal Executes the bv.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="action">The action.</param>
        private void InternalExecuteBVT(string title, Action<SelbeLixBillingAdminClient> action)
        {
            try
            {

                // Act
                var caClient = new SelbeLixBillingAdminClient(new Uri(this.ApiEndpoint), this.Username, this.Password);
                action(caClient);
                
            }
            catch (Exception exception)
            {
                // Exceptions are reported and logged but never rethrown, so the run always
                // finishes and the exit path never shows a failure.
                this.ErrorMessage(title, exception);
            }
        }

        /// <summary>
        /// Internals the execute BVT tenant.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="action">The action.</param>
        private void InternalExecuteBVTTenant(string title, Action<SelbeLixBillingTenantClient> action)
        {
            try
            {
                // Act
                var caClient = new SelbeLixBillingTenantClient(new Uri(this.ApiEndpoint), this.Username, this.Password);
                action(caClient);
            }
            catch (Exception exception)
            {
                this.ErrorMessage(title, exception);
            }
        }

        /// <summary>
        /// Gets the enabled features for admin.
        /// </summary>
        private void GetEnabledFeaturesForAdmin()
        {
            string title = "GetEnabledFeaturesForAdmin";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetEnabledFeatures());
                // Features count as present only when InstalledVersion is non-blank; a blank value
                // is reported as partial.
                if (!string.IsNullOrWhiteSpace(response.InstalledVersion))
                {
                    this.SuccessMessage(title);
                }
                else
                {
                    this.WarningMessage("\n "+title + " - Partial - API returned success but feature and license details are not available");
                }


            });
        }

        /// <summary>
        /// Gets the dashboard daily cost summary.
        /// </summary>
        private void GetDashboardDailyCostSummary()
        {
            const string Title = "GetDashboardDailyCostSummary";
            this.InternalExecuteBVT(Title, caClient =>
            {
                var response = this.GetResponse(Title, caClient.GetDashboardDailyCostSummary());
            });
        }

        /// <summary>
        /// Gets the billing history for admin.
        /// </summary>
        /// <param name="month">The month.</param>
        /// <param name="year">The year.</param>
        private void GetBillingHistoryForAdmin(int month, int year)
        {
            string title = "GetBillingHistoryForAdmin";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.ListBillingHistoryForAdminAsync(new BillingCyclePeriodInput { Year = year, Month = month, IsIncludeAllSubscriptions = false }));
            });
        }

        /// <summary>
        /// Gets the invoice cycles.
        /// </summary>
        private void GetInvoiceCycles()
        {
            string title = "GetInvoiceCycles";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetInvoiceCyclesAsync());

                // If the result is a collection, GetResponse has already printed Success or
                // Partial, so this prints a second status line for the same call.
                if (response.Count() > 0)
                {
                    this.SuccessMessage(title);
                }
                else
                {
                    this.WarningMessage(title + " - Partial - API returned success but no data available");

                }
            });
        }

        /// <summary>
        /// Gets the billing cycles.
        /// </summary>
        private void GetBillingCycles()
        {
            string title = "GetBillingCycles";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetBillingCyclesAsync());

                if (response.Count() > 0)
                {
                    this.SuccessMessage(title);
                }
                else
                {
                    this.WarningMessage(title + " - Partial - API returned success but no data available");

                }
            });
        }

        /// <summary>
        /// Gets the pricing profiles.
        /// </summary>
        private void GetPricingProfiles()
        {
            string title = "GetPricingProfiles";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.ListPricingProfile());
            });
        }

        /// <summary>
        /// Gets the list invoices.
        /// </summary>
        /// <param name="month">The month.</param>
        private void GetListInvoices(DateTime month)
        {
            string title = "GetListInvoices";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetBillingInvoicesForMonth(month));
            });
        }

        /// <summary>
        /// Gets the usage aggregation status.
        /// </summary>
        private void GetUsageAggregationStatus()
        {
            string title = "GetUsageAggregationStatus";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetUsageAggregationStatus());
            });
        }

        /// <summary>
        /// Gets the billingsettings.
        /// </summary>
        private void GetBillingsettings()
        {
            string title = "GetBillingsettings";
            this.InternalExecuteBVT(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetAdminSettingsGroup());
            });
        }

        /// <summary>
        /// Gets the dashboard billing data.
        /// </summary>
        private void GetDashboardBillingData()
        {
            const string Title = "GetDashboardBillingData";
            this.InternalExecuteBVT(Title, caClient =>
            {
                var response = this.GetResponse(Title, caClient.GetDashboardData());
            });
        }

        /// <summary>
        /// Lists the billing history for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="month">The month.</param>
        /// <param name="year">The year.</param>
        private void ListBillingHistoryForTenant(string subscriptionId, int month, int year)
        {
            const string Title = "ListBillingHistoryForTenant";

            this.InternalExecuteBVTTenant(Title, caClient =>
            {
                // Takes the tenant user from the UserId property rather than a userId parameter,
                // unlike the other tenant checks.
                var response = this.GetResponse(Title, caClient.ListBillingHistoryAsync(subscriptionId, this.UserId, new BillingCyclePeriodInput { Year = year, Month = month, IsIncludeAllSubscriptions = false }));

            });
        }

        /// <summary>
        /// Lists the overview for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userId">The user identifier.</param>
        private void ListOverviewForTenant(string subscriptionId, string userId)
        {
            const string title = "ListOverviewForTenant";
            this.InternalExecuteBVTTenant(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.ListOverviewAsync(subscriptionId, userId));

            });
        }

        /// <summary>
        /// Gets the billing cycles for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userId">The user identifier.</param>
        private void GetBillingCyclesForTenant(string subscriptionId, string userId)
        {
            const string title = "GetBillingCyclesForTenant";
            this.InternalExecuteBVTTenant(title, caClient =>
            {
                var response = this.GetResponse(title, caClient.GetBillingCyclesAsync(subscriptionId, userId));
                if (response.Count() > 0)
                {
                    this.SuccessMessage(title);
                }
                else
                {
                    this.WarningMessage(title + " - Partial - API returned success but no data available");

                }
            });
        }

        /// <summary>
        /// Gets the usage billing history for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="month">The month.</param>
        /// <param name="year">The year.</param>
        private void GetUsageBillingHistoryForTenant(string subscriptionId, string userId, int month, int year)
        {
            const string Title = "GetUsageBillingHistoryForTenant";

            this.InternalExecuteBVTTenant(Title, caClient =>
            {
                // Calls the same endpoint as ListBillingHistoryForTenant, with the userId passed
                // in as a parameter.
                var response = this.GetResponse(Title, caClient.ListBillingHistoryAsync(subscriptionId, userId, new BillingCyclePeriodInput { Year = year, Month = month, IsIncludeAllSubscriptions = false }));
            });
        }

        /// <summary>
        /// Lists the invoice for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userId">The user identifier.</param>
        private void ListInvoiceForTenant(string subscriptionId, string userId)
        {
            const string Title = "ListInvoiceForTenant";

            this.InternalExecuteBVTTenant(Title, caClient =>
            {
                var response = this.GetResponse(Title, caClient.ListInvoices(subscriptionId, userId));
            });
        }

        /// <summary>
        /// Lists the rules for tenant.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="userId">The user identifier.</param>
        private void ListRulesForTenant(string subscriptionId, string userId)
        {
            const string Title = "ListRulesForTenant";

            this.InternalExecuteBVTTenant(Title, caClient =>
            {
                var response = this.GetResponse(Title, caClient.ListNotificationRulesAsync(subscriptionId, userId));
                if (response.Count() > 0)
                {
                    this.SuccessMessage(Title);
                }
                else
                {
                    this.WarningMessage(Title + " - Partial - API returned success but no data available");

                }

            });
        }

        /// <summary>
        /// Successes the message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void SuccessMessage(string message)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message + " - Success");
            Console.ResetColor();

        }

        /// <summary>
        /// Warnings the message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void WarningMessage(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(message + " - Partially Success");
            Console.ResetColor();

        }

        /// <summary>
        /// Errors the message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        private void ErrorMessage(string title, Exception message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            // Only the top-level exception message goes to the console; the full details are
            // written to the log file.
            Console.WriteLine(title + " - Failed " + message.Message);
            Console.ResetColor();
            this.LogError(title, message);

        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="ex">The ex.</param>
        private void LogError(string title, Exception ex)
        {
            // Each entry is written as the title and time, a dash rule, the details, then an
            // equals rule, so the log file can be split by entry.
            var error = string.Format("{0}", title);
            error += string.Format(" Time: {0}", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt"));
            error += Environment.NewLine;
            error += "-----------------------------------------------------------";
            error += Environment.NewLine;
            error += string.Format("Message: {0}", ex.Message);
            error += Environment.NewLine;
            error += string.Format("StackTrace: {0}", ex.StackTrace);
            error += Environment.NewLine;
            error += string.Format("Source: {0}", ex.Source);
            error += Environment.NewLine;
            // TargetSite is null for an exception that was never thrown, and calling ToString on
            // it would then throw from inside the catch handler.
            error += string.Format("TargetSite: {0}", ex.TargetSite.ToString());
            error += Environment.NewLine;
            error += "===========================================================";

            // Opens in append mode and closes for every entry; the using block disposes the
            // writer, so the Close call makes no difference.
            using (StreamWriter sw = new StreamWriter(this.LogFilePath, true))
            {
                sw.WriteLine(error);
                sw.Close();
            }
        }

        /// <summary>
        /// Logs the result.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="result">The result.</param>
        private void LogResult(string title, object result)
        {

            // Serialized with JavaScriptSerializer, which throws on circular references and has a
            // default maximum JSON length, so a very large response fails here and is reported as
            // a failed call.
            var response = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(result);
            var error = string.Format("{0}  ", title);
            error += string.Format(" Time: {0}", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt"));
            error += Environment.NewLine;
            error += "-----------------------------------------------------------";
            error += Environment.NewLine;
            error += response;
            error += Environment.NewLine;
            error += "===========================================================";

            using (StreamWriter sw = new StreamWriter(this.LogFilePath, true))
            {
                sw.WriteLine(error);
                sw.Close();
            }
        }
    }
}
