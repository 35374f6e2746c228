/*
 * Runs a fixed sequence of periodic maintenance jobs for the billing database each time
 * DoProcessing is called. In a WAP deployment it first syncs plan names, subscription names and
 * co-admins from WAP and checks license expiry. Otherwise it syncs co-admins through the Hybr
 * helper and reads Azure Stack subscriptions, offers and plans from the admin ARM endpoint. In
 * every deployment it then refreshes daily summary costs, the CSP Azure rate card, CSP offers and
 * CSP customer subscriptions, purges old billing rows, recomputes recent billing history and
 * updates the daily tenant cost report. Each job opens its own repository from RepoFactory and
 * sits in its own try block, so a non-fatal failure is logged and later jobs still run. Two fields
 * carry state between calls: isCspProductFeatureEnabled, re-read at the start of each run, and
 * isAzureRateCardUpdated, set while meters are merged and then read to decide whether all
 * processors are restarted.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.Billing.Operations;
using SelbeLix.Billing.Services;
using SelbeLix.Billing.Lanvitor;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.Csp.Provider.Api;
using SelbeLix.Csp.Provider.PartnerCenter;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.License;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.AzureStack;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Microsoft.Store.PartnerCenter.Models.Offers;
using Microsoft.Store.PartnerCenter.Models.RateCards;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Has no per-record input: each DoProcessing call walks the whole job list. Settings, Azure
    /// Stack credentials and the admin API client are fixed at construction; only the CSP flag and
    /// the rate-card flag change between runs.
    /// </summary>
    internal class GeneralTasksProcessor : BillingJobProcessorBase
    {
        /// <summary>
        /// Source of the two sync switches, which are parsed once in the constructor, so changing
        /// them takes effect only for a new instance.
        /// </summary>
        private readonly GeneralTasksProcessorSettings settings;
        /// <summary>
        /// Azure Stack connection settings; copied into the fields below only when the deployment
        /// is not WAP.
        /// </summary>
        private readonly AzureStackUsageRecordProcessorSettings azureStackSettings;
        /// <summary>
        /// Passed to LicenseHelper both for the CSP license check and for reading the enabled
        /// product features.
        /// </summary>
        private readonly CoreSettings _coreSettings;
        /// <summary>
        /// Source name passed with every log entry this class writes.
        /// </summary>
        public static readonly string LogSourceName = "GeneralTasksProcessor";
        /// <summary>
        /// Admin API client used only to create billing subscriptions for Azure Stack
        /// subscriptions; stays null if the constructor could not build it.
        /// </summary>
        private readonly SelbeLixBillingAdminClient _adminClient;
        /// <summary>
        /// Gates SyncingSubscriptionName in the WAP branch of DoProcessing.
        /// </summary>
        private readonly bool isSyncingSubscriptionNameEnabled;
        /// <summary>
        /// Chooses between the WAP jobs and the Hybr / Azure Stack jobs for the whole lifetime of
        /// the instance.
        /// </summary>
        private readonly bool isWapDeployment;
        /// <summary>
        /// Gates both Azure Stack sync jobs in the non-WAP branch.
        /// </summary>
        private readonly bool isSyncingAzsSubscriptionsEnabled;

        /// <summary>
        /// Plans list their quotas by id; the first quota id containing this text is the one
        /// GetBillingQuotaId parses.
        /// </summary>
        public static readonly string AdminBillingServiceProviderName = "SelbeLix.Billing.Admin";

        /// <summary>
        /// Provider segment of the admin ARM path used to list Azure Stack subscriptions.
        /// </summary>
        public static readonly string AdminSubscriptionServiceProviderName =
            "Microsoft.Subscriptions.Admin";

        /// <summary>
        /// Builds daily summary costs; called once per run for every deployment type.
        /// </summary>
        private readonly ReportsSummaryGenerator reportsSummaryGenerator;
        /// <summary>
        /// Builds the daily tenant cost report as the last job of each run; unlike the summary
        /// generator it also receives the state manager.
        /// </summary>
        private readonly DailyTenantCostReportGenerator dailyTenantCostReportGenerator;
        /// <summary>
        /// Reset to false at the start of every meter merge and set to true by
        /// AddOrUpdateAzureRateCardMeters when any meter row is added; UpdatingAzureRateCard reads
        /// it after saving to decide on the processor restart.
        /// </summary>
        private bool isAzureRateCardUpdated;
        /// <summary>
        /// Re-read from ProductFeaturesSettings at the start of each DoProcessing call; gates all
        /// three CSP jobs.
        /// </summary>
        private bool isCspProductFeatureEnabled;
        /// <summary>
        /// Tenant, application, authority, certificate and token-resource values used to request an
        /// Azure Stack token; set only when the deployment is not WAP.
        /// </summary>
        private readonly string _tenantId;
        /// <summary>
        /// Admin subscription id placed in the URL that lists Azure Stack subscriptions.
        /// </summary>
        private readonly string _defaultProviderSubId;
        private readonly string _applicationId;
        private readonly string _tenantAuthorityUrl;
        private readonly string _certificateThumbprint;
        private readonly string _tokenRequestResourceUrl;
        /// <summary>
        /// Base of every Azure Stack request; when null or empty, the three Azure Stack Get methods
        /// return empty objects without making a request.
        /// </summary>
        private readonly string _adminArmEndpoint;
        /// <summary>
        /// Query string appended to every Azure Stack admin request.
        /// </summary>
        const string azsApiVersionString = "api-version=2015-11-01";
        /// <summary>
        /// Second dot-separated segment of the admin endpoint.
        /// </summary>
        private readonly string _location;
        /// <summary>
        /// Passed to AzureStackConnection.Initialize along with the other credentials when a token
        /// is requested.
        /// </summary>
        private readonly bool _isAdfs;

        /// <summary>
        /// Reads the sync switches, decides the deployment type once, copies Azure Stack
        /// credentials only outside WAP, creates the two report generators and finally the admin
        /// client. A failure while building the admin client is logged and swallowed, so the
        /// processor is still created.
        /// </summary>
        public GeneralTasksProcessor(GeneralTasksProcessorSettings settings, CoreSettings coreSettings, AzureStackUsageRecordProcessorSettings azureStackSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            isSyncingSubscriptionNameEnabled = settings.IsSyncingSubscriptionNameEnabled.TryParseBool();
            isSyncingAzsSubscriptionsEnabled = settings.IsSyncingAzsSubscriptionsEnabled.TryParseBool();
            _coreSettings = coreSettings;
            this.settings = settings;
            this.azureStackSettings = azureStackSettings;
            isWapDeployment = RPSettingsService.IsWapDeployment();
            if (isWapDeployment == false)
            {
                _tenantId = azureStackSettings.TenantId;
                _defaultProviderSubId = azureStackSettings.AdminSubscriptionId;
                _applicationId = azureStackSettings.ApplicationId;
                _tenantAuthorityUrl = azureStackSettings.AzureStackAuthorityEndpointUrl;
                _certificateThumbprint = azureStackSettings.CertificateThumbprint;
                _tokenRequestResourceUrl = azureStackSettings.AzureStackTokenRequestResourceUrl;
                _isAdfs = azureStackSettings.IsADFS.TryParseBool();
                _adminArmEndpoint = azureStackSettings.AzureStackAdminArmEndpointUrl;

                if (!_adminArmEndpoint.IsNullOrEmpty())
                {
                    // Splits the endpoint on dots and keeps the second part, so a host written as
                    // a.b.c gives b; an endpoint with no dot makes the index throw.
                    _location = _adminArmEndpoint.Split('.')[1];
                }
            }

            // Both generators get the scheduler inherited from the base and the same repository
            // factory.
            reportsSummaryGenerator = new ReportsSummaryGenerator(scheduler, repoFactory);
            dailyTenantCostReportGenerator = new DailyTenantCostReportGenerator(scheduler, repoFactory, stateManager);

            try
            {
                // new Uri throws on a null or malformed BillingApiUrl, which the catch below logs,
                // leaving _adminClient null.
                var adminApiUri = new Uri(coreSettings.BillingApiUrl);
                _adminClient = new SelbeLixBillingAdminClient(adminApiUri, coreSettings.BillingApiUserName, coreSettings.BillingApiPassword);
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Error while initializing SelbeLixBillingAdminClient.\nException:\n" + ex, new object[0]);
            }
        }

        /// <summary>
        /// Runs each job in a fixed order, each wrapped so that a non-fatal exception is logged and
        /// the next job still runs, while an exception for which IsFatal is true is rethrown and
        /// ends the run. The CSP feature flag is read first because three later jobs depend on it,
        /// and billing history is recomputed after the purge, so it sees the database as the purge
        /// left it. The returned value is always false.
        /// </summary>
        internal override async Task<bool> DoProcessing()
        {
            // Short-lived repository used only to read the feature flag; each job below opens its
            // own.
            using (var db = this.RepoFactory.Create())
            {
                // Refreshed on every run, so a change to the CSP feature setting takes effect
                // without recreating the processor.
                this.isCspProductFeatureEnabled = RPSettingsService.GetAppSettings<ProductFeaturesSettings>(db, false).IsCSPFeatureEnabled;
            }

            if (isWapDeployment)
            {
                try
                {
                    // Plan names are filled before the optional name sync; the two share one try
                    // block, though each also catches its own per-subscription errors.
                    UpdatingPlanNameForExistingSubscriptions();
                    if (isSyncingSubscriptionNameEnabled)
                    {
                        SyncingSubscriptionName();
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Updating Plan Name for Subscriptions failed.\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, errorMsg, new object[0]);
                    if (ex.IsFatal())
                    {
                        throw;
                    }
                }
                try
                {
                    // In its own try, so a failure in the plan or name sync does not stop co-admin
                    // syncing.
                    SyncingCoAdminIdsForRegisteredSubscriptionsInWap();
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Updating Co-Admin(s) for Subscriptions failed.\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, errorMsg, new object[0]);
                    if (ex.IsFatal())
                    {
                        throw;
                    }
                }
                try
                {
                    // The license expiry check and its e-mail notices run only in the WAP branch.
                    UpdateLicenseExpireDays();
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Updating License Expiration Days failed.\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, errorMsg, new object[0]);
                    if (ex.IsFatal())
                    {
                        throw;
                    }
                }
            }
            else
            {
                try
                {
                    // Co-admin sync through the Hybr helper applies only to Hybr builds; in other
                    // non-WAP builds this block does nothing.
                    if (BillingBuildConfigurationHelper.IsHybr())
                    {
                        await SyncHybrSubscriptionCoAdmins();
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Syncing Co-Admins for Hybr Subscription failed.\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, errorMsg, new object[0]);
                    if (ex.IsFatal())
                    {
                        throw;
                    }
                }
                try
                {
                    if (isSyncingAzsSubscriptionsEnabled)
                    {
                        // Runs before SyncAzureStackSubscriptions, so in a Mas build it only
                        // renames subscriptions that already exist in the billing database on this
                        // run.
                        await SyncSubscriptionNameForAzsSubscriptions();
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Syncing Subscription Name for Azure Stack Subscriptions failed.\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, errorMsg, new object[0]);
                    if (ex.IsFatal())
                    {
                        throw;
                    }
                }
                // Billing subscriptions are created from Azure Stack offers and plans only in Mas
                // builds, and only when Azure Stack syncing is switched on.
                if (BillingBuildConfigurationHelper.IsMas())
                {
                    try
                    {
                        if (isSyncingAzsSubscriptionsEnabled)
                        {
                            await SyncAzureStackSubscriptions();
                        }
                    }
                    catch (Exception ex)
                    {
                        string errorMsg = string.Format("Syncing Subscription Name for Azure Stack Subscriptions failed.\nException:\n{0}", ex);
                        Log.WriteError(LogSourceName, errorMsg, new object[0]);
                        if (ex.IsFatal())
                        {
                            throw;
                        }
                    }
                }
            }            

            try
            {
                // Runs for every deployment type.
                reportsSummaryGenerator.UpdatingDailySummaryCost();
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Updating Daily Summary cost failed.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg, new object[0]);
                if (ex.IsFatal())
                {
                    throw;
                }
            }
            try
            {
                if (this.isCspProductFeatureEnabled)
                {
                    // The license is checked separately for each CSP job; when it is off, each job
                    // logs its own error instead of running.
                    if (LicenseHelper.IsCSPLicenseEnabled(this._coreSettings))
                    {
                        // Updates at most once per UTC day based on a stored timestamp, and may
                        // stop and start all processors when meters changed.
                        UpdatingAzureRateCard();
                    }
                    else
                    {
                        Log.WriteError(LogSourceName, "CSP License is not enabled or expired. The following will not be updated.\nAzure Rate card information.\n");

                    }
                }

            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Updating azure Rate Card falied.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg, new object[0]);
                if (ex.IsFatal())
                {
                    throw;
                }
            }
            try
            {
                if (this.isCspProductFeatureEnabled)
                {
                    if (LicenseHelper.IsCSPLicenseEnabled(this._coreSettings))
                    {
                        // UpdatingCspOffers is declared async void, so this call returns once the
                        // method first awaits and the rest runs on its own; it catches and logs
                        // its own exceptions.
                        UpdatingCspOffers();
                    }
                    else
                    {
                        Log.WriteError(LogSourceName, "CSP License is not enabled or expired. The following will not be updated.\nCSP offers");
                    }
                }

            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Updating CSP Offers falied.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg, new object[0]);
                if (ex.IsFatal())
                {
                    throw;
                }
            }
            try
            {
                if (this.isCspProductFeatureEnabled)
                {
                    if (LicenseHelper.IsCSPLicenseEnabled(this._coreSettings))
                    {
                        // Collects the subscriptions of every CSP customer before writing any of
                        // them.
                        UpdateCspCustomerSubscriptions();
                    }
                    else
                    {
                        Log.WriteError(LogSourceName, "CSP License is not enabled or expired. CSP Subscriptions for Customers will not be updated");
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Updating CSP Customer Subscriptions failed.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg, new object[0]);
                if (ex.IsFatal())
                {
                    throw;
                }
            }

            try
            {
                // Purge decides for itself whether to run; it does nothing unless purging is
                // enabled and has not yet run this month.
                Purge();
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Purging old records failed.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg, new object[0]);
                if (ex.IsFatal())
                {
                    throw;
                }
            }
            try
            {
                // Recomputes billing history for recent months inside one transaction.
                UpdateBillingHistory();
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Updating Billing History failed.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg, new object[0]);
                if (ex.IsFatal())
                {
                    throw;
                }
            }
            try
            {
                // Last job of the run; it follows the same rethrow rule as the others.
                dailyTenantCostReportGenerator.UpdateDailyTenantCostReport();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Updating Daily Tenant Cost Report failed. \nException: \n" + $"{ex}");
                if (ex.IsFatal())
                {
                    throw;
                }
            }            

            // Always false; Task.FromResult wraps it so the awaited value is available at once.
            return await Task.FromResult(false);

        }
        /// <summary>
        /// Deletes old billing rows at most once per calendar month, and only after usage
        /// aggregation has run in the current month. The state of InvoiceMonthlyDataGenerator tells
        /// when aggregation last ran, and the LastPurgedOn setting, rewritten after each purge,
        /// tells when this last ran. Example: with PurgeRecordsOlderThanMonths at 6, a run in a
        /// month where aggregation already finished and the last purge was in an earlier month
        /// deletes rows dated before the reference six months back, then stores the current time.
        /// </summary>
        private void Purge()
        {
            using (var db = this.RepoFactory.Create())
            {
                // UTC is used both for the month checks and for the stored LastPurgedOn value.
                DateTime currentTime = DateTime.UtcNow;
                // Fallback when LastPurgedOn is empty: one month back, which passes the
                // not-this-month test below so a first purge can run.
                DateTime lastPurgedTime = currentTime.AddMonths(-1);

                bool isPurgeEnabled;
                // Value is read without a null check, so the IsPurgeOldRecordsEnabled setting must
                // exist.
                isPurgeEnabled = db.GetAppSetting("GeneralTasksProcessor", "IsPurgeOldRecordsEnabled").Value.TryParseBool();
                if (!isPurgeEnabled)
                    return;

                // Purging waits until this last processed time falls in the current month.
                DateTime lastSuccessfulUsageAggregationTime = stateManager.GetState(InvoiceMonthlyDataGenerator.StateName).LastProcessedTime;

                IAppSettingData lastPurgedOnSetting = db.GetAppSetting("GeneralTasksProcessor", "LastPurgedOn");
                if (!lastPurgedOnSetting.Value.IsNullOrEmpty())
                {
                    // Written with the invariant culture by UpdateLastPurgedOnAppSetting.
                    lastPurgedTime = lastPurgedOnSetting.Value.ToDateTime();
                }
                // Purge only when all three hold: aggregation ran this month, the last purge is
                // earlier than now, and the last purge was in a different month. A second run in
                // the same month fails the last test and returns.
                if (!(lastSuccessfulUsageAggregationTime.IsOfSameMonth(currentTime)
                    && lastPurgedTime < currentTime
                    && !lastPurgedTime.IsOfSameMonth(currentTime)))
                    return;

                // Number of whole months counted back from the reference below to get the cut-off.
                int purgeMonths = db.GetAppSetting("GeneralTasksProcessor", "PurgeRecordsOlderThanMonths").Value.TryParseInt();
                // The cut-off is counted back from the value GetDateTimeAtThisMonth returns for
                // now, not from now itself.
                var monthStartTime = currentTime.GetDateTimeAtThisMonth();
                DateTime startTimeForPurge = monthStartTime.AddMonths(-purgeMonths);

                // LastPurgedOn is written after PurgeData returns even when some tables failed,
                // since PurgeData logs per-table errors instead of throwing.
                PurgeData(db, startTimeForPurge);
                UpdateLastPurgedOnAppSetting(db, currentTime);
            }
        }

        /// <summary>
        /// Writes the run time as LastPurgedOn through AddOrUpdateAppSetting; Purge reads this
        /// marker to keep purges to one per month.
        /// </summary>
        private static void UpdateLastPurgedOnAppSetting(ISelbeLixBillingRepository db, DateTime currentTime)
        {
            IAppSettingData lastPurgedOnSetting = new AppSettingInfo
            {
                Key = "LastPurgedOn",
                Value = currentTime.ToString(CultureInfo.InvariantCulture),
                Group = "GeneralTasksProcessor",
                Version = "1.0",                
                UpdatedByUser = "System",
                LastUpdatedTime = currentTime
            };
            db.AddOrUpdateAppSetting(lastPurgedOnSetting);
        }

        /// <summary>
        /// Deletes, from each table in the fixed map, every row whose date column is earlier than
        /// startTime. Each table runs in its own transaction, so a failure in one table is logged
        /// and the loop moves on without undoing tables already committed.
        /// </summary>
        private static void PurgeData(ISelbeLixBillingRepository db, DateTime startTime)
        {
            // Key is the table name and value is the date column compared with the cut-off;
            // invoices use their invoice start time and send records their creation time.
            Dictionary<string, string> tableMap = new Dictionary<string, string>
            {
                { "BillingHourlyRecords", "StartTime" },
                { "BillingDailyRecords", "StartTime" },
                { "BillingMonthlyRecords", "StartTime" },

                { "BillingMonthlyRunningSummary", "StartTime" },
                { "BillingMonthlyResourceSummaries", "StartTime" },
                { "BillingInvoiceLineItems", "StartTime" },
                { "BillingInvoices", "InvoiceStartTime" },

                { "BillingUserInvoiceLineItems", "StartTime" },
                { "BillingUserInvoices", "InvoiceStartTime" },

                { "BillingInvoiceSendInfos", "InvoiceSendCreatedTime" }
            };

            foreach (var table in tableMap)
            {
                try
                {
                    Log.WriteWarning(LogSourceName, $"Purging records in Table {table.Key} older than {startTime}");
                    using (var transaction = db.BeginTransaction())
                    {
                        // Table and column names come only from the fixed map above and are placed
                        // in the SQL text, while the cut-off is bound as the parameter @p0.
                        db.ExecuteSqlCommand($"DELETE FROM  [{table.Key}] WHERE [{table.Value}] < @p0", startTime);
                        transaction.Commit();
                    }
                    Log.WriteInfo(LogSourceName, $"Purged records in Table {table.Key} older than {startTime}");
                }
                catch (Exception e)
                {
                    Log.WriteError(LogSourceName, "Error Purging records in " + table.Key + " table:\n " + e.ToString());
                }
            }
            // The deletes are already committed in their own transactions; this saves any other
            // pending changes on the context.
            db.SaveChanges();
        }


        /// <summary>
        /// Compares the days left on the license with the number stored in LicenseExpiryInDays and
        /// acts only when they differ, so each day count triggers at most one notice. Expiry comes
        /// from the first enabled feature; with none enabled, today is used, giving 0 days. E-mails
        /// go out when expiry is exactly one month ahead, 15 or 7 days ahead, or on the expiry day
        /// itself. Example: expiry 15 days ahead with 16 stored sends a 15-day notice and stores
        /// 15; a later run that day finds 15 stored and does nothing.
        /// </summary>
        public void UpdateLicenseExpireDays()
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                var emailNotificationHelper = new LicenseEmailNotificationHelper(db);
                IAppSettingData licenseExpireDaysApp = db.GetAppSetting("LicenseDetails", "LicenseExpiryInDays");
                ProductFeatures productFeautes = LicenseHelper.GetFeatures(this._coreSettings);
                DateTime currentDate = DateTime.UtcNow.Date;
                // Only the first enabled feature's license is checked.
                ProductFeature firstFeature = productFeautes.EnabledFeatures.FirstOrDefault();
                DateTime latestExpiry = firstFeature == null ? currentDate : firstFeature.License.Expiration.Date;
                if (latestExpiry >= currentDate)
                {
                    // A missing or unreadable stored value counts as 0.
                    int days = licenseExpireDaysApp.Value.TryParseInt(0);
                    int expireInDays = (latestExpiry - currentDate).Days;
                    if (days != expireInDays)
                    {
                        // The one-month test compares dates, so it holds only on the day exactly
                        // one calendar month before expiry; apart from that, 15 and 7 are the only
                        // day counts that notify.
                        if (latestExpiry.AddMonths(-1) == currentDate || expireInDays == 15 || expireInDays == 7)
                        {
                            emailNotificationHelper.SendEmailNotificationForLicenseExpiry(expireInDays);
                        }
                        else if (latestExpiry == currentDate)
                        {
                            // Expiry day: expireInDays is 0 here.
                            emailNotificationHelper.SendEmailNotificationForLicenseExpiry(0);
                        }

                        // Stored even when no e-mail was sent, so the next notice depends on the
                        // next change of the count.
                        licenseExpireDaysApp.Value = expireInDays.ToString();
                        licenseExpireDaysApp.LastUpdatedTime = DateTime.UtcNow;
                        db.SaveChanges();
                    }
                }
                else
                {
                    // Already expired: notify once with 0 days and store "0" so later runs stay
                    // quiet.
                    if (licenseExpireDaysApp.Value != "0")
                    {
                        emailNotificationHelper.SendEmailNotificationForLicenseExpiry(0);
                        licenseExpireDaysApp.Value = "0";
                        db.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Copies each active subscription's name from WAP into the billing database, saving after
        /// each subscription. A failure for one subscription is logged with its id and admin id and
        /// the loop continues; the outer catch covers failures while listing the subscriptions.
        /// </summary>
        private void SyncingSubscriptionName()
        {
            try
            {
                using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
                {
                    var subscriptionDataObjects = db.GetActiveSubscriptionsList();

                    foreach (ISubscriptionData subscriptionDataObject in subscriptionDataObjects)
                    {
                        try
                        {
                            // Blocks for up to five minutes per subscription; see
                            // GetSubscriptionFromWap.
                            AdminSubscription subscriptionInWap = GetSubscriptionFromWap(subscriptionDataObject);
                            if (subscriptionInWap != null)
                            {
                                UpdateSubscriptionName(subscriptionInWap, subscriptionDataObject, db);
                            }
                            else
                            {
                                Log.WriteWarning(LogSourceName, "Fetching Subscription in WAP returned null.SubscriptionId: " + subscriptionDataObject.SubscriptionId + ", UserId: " + subscriptionDataObject.AdminId + ".");
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorMsg = "Exception while fetching Subscription Name from WAP. SubscriptionId: " + subscriptionDataObject.SubscriptionId + ", UserId: " + subscriptionDataObject.AdminId + ".\nException:\n" + ex.ToString();
                            Log.WriteError(LogSourceName, errorMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Exception when fetching Subscription from WAP.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg);
            }
        }

        /// <summary>
        /// For each active subscription, asks the Hybr helper for the subscription and stores its
        /// CoAdminIds list as JSON. Subscriptions are handled one at a time, awaiting each request;
        /// a failure on one is logged and the loop moves on.
        /// </summary>
        public async Task SyncHybrSubscriptionCoAdmins()
        {
            try
            {
                using (var db = this.RepoFactory.Create())
                {
                    var subscriptionDataObjects = db.GetActiveSubscriptionsList();

                    foreach (ISubscriptionData subscriptionData in subscriptionDataObjects)
                    {
                        try
                        {
                            // Settings are read again from the HybrSettings group for every
                            // subscription.
                            var settings = GetHybrSettings(db);

                            var subscriptionInHybr = await GetSubscriptionFromHybr(subscriptionData, settings);
                            if (subscriptionInHybr != null)
                            {
                                UpdateCoAdminIds(subscriptionInHybr.CoAdminIds, subscriptionData, db);
                            }
                            else
                            {
                                Log.WriteWarning(LogSourceName, "Fetching Subscription in Hybr returned null. SubscriptionId: " + subscriptionData.SubscriptionId + ", UserId: " + subscriptionData.AdminId + ".");
                            }
                        }
                        catch (Exception e)
                        {
                            string errorMsg = "Exception while fetching Subscription Name from Hybr. SubscriptionId: " + subscriptionData.SubscriptionId + ", UserId: " + subscriptionData.AdminId + ".\nException:\n" + e.ToString();
                            Log.WriteError(LogSourceName, errorMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Exception when fetching Subscription from Hybr to sync co-admins.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg);
            }
        }

        /// <summary>
        /// Builds HybrSettings from only the app settings in the HybrSettings group.
        /// </summary>
        private static HybrSettings GetHybrSettings(ISelbeLixBillingRepository db)
        {
            return new HybrSettings(new SettingsReader(db.GetAppSettings("HybrSettings").ToList()));
        }

        /// <summary>
        /// Creates a new helper on every call and fetches the subscription by its id.
        /// </summary>
        private static async Task<WapSubscription> GetSubscriptionFromHybr(ISubscriptionData subscriptionData, HybrSettings settings)
        {
            var trisul = new SelbeLix.Billing.Lanvitor.LanvitorAdminHelper(settings);
            return await trisul.GetHybrSubscriptionInfo(subscriptionData.SubscriptionId);
        }

        /// <summary>
        /// Same loop as SyncingSubscriptionName, but stores WAP's CoAdminNames list as the
        /// subscription's CoAdminIds.
        /// </summary>
        private void SyncingCoAdminIdsForRegisteredSubscriptionsInWap()
        {
            try
            {
                using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
                {
                    var subscriptionDataObjects = db.GetActiveSubscriptionsList();

                    foreach (ISubscriptionData subscriptionData in subscriptionDataObjects)
                    {
                        try
                        {
                            AdminSubscription subscriptionInWap = GetSubscriptionFromWap(subscriptionData);
                            if (subscriptionInWap != null)
                            {
                                UpdateCoAdminIds(subscriptionInWap.CoAdminNames, subscriptionData, db);
                            }
                            else
                            {
                                Log.WriteWarning(LogSourceName, "Fetching Subscription in WAP returned null.SubscriptionId: " + subscriptionData.SubscriptionId + ", UserId: " + subscriptionData.AdminId + ".");
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorMsg = "Exception while fetching Subscription Name from WAP. SubscriptionId: " + subscriptionData.SubscriptionId + ", UserId: " + subscriptionData.AdminId + ".\nException:\n" + ex.ToString();
                            Log.WriteError(LogSourceName, errorMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Exception when fetching Subscription from WAP.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, errorMsg);
            }
        }
       
        /// <summary>
        /// Calls the WAP admin helper synchronously. The timed wait only decides whether an error
        /// is logged; reading Result afterwards still waits for the task to finish and, if it
        /// faulted, throws an AggregateException that the caller's per-subscription catch logs.
        /// </summary>
        private static AdminSubscription GetSubscriptionFromWap(ISubscriptionData subscriptionData)
        {
            var task = WAPAdminHelper.GetWAPHelper().GetAdminSubscription(subscriptionData.SubscriptionId);
            task.Wait(TimeSpan.FromMinutes(5));
            if (task.Status != TaskStatus.RanToCompletion)
            {
                Log.WriteError(LogSourceName, "Error fetching Subsccription from WAP. Exception: " + task.Exception);
            }
            return task.Result;
        }

        /// <summary>
        /// A null sub is ignored; otherwise the WAP name is copied and saved at once, so each
        /// subscription is its own save.
        /// </summary>
        private static void UpdateSubscriptionName(AdminSubscription subscriptionInWap, ISubscriptionData sub, ISelbeLixBillingRepository db)
        {
            if (sub == null)
            {
                return;
            }
            sub.SubscriptionName = subscriptionInWap.SubscriptionName;
            db.SaveChanges();
        }

        /// <summary>
        /// Stores the list as a JSON array string, e.g. two names a and b become ["a","b"], and a
        /// null list becomes the text null. Saves at once.
        /// </summary>
        private void UpdateCoAdminIds(IList<string> coAdmins, ISubscriptionData sub, ISelbeLixBillingRepository db)
        {
            if (sub == null)
            {
                return;
            }
            sub.CoAdminIds = JsonConvert.SerializeObject(coAdmins);
            db.SaveChanges();
        }

        /// <summary>
        /// Fills plan names in one repository and saves again after UpdatePlanName, which has
        /// already saved unless it caught an error.
        /// </summary>
        private void UpdatingPlanNameForExistingSubscriptions()
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                UpdatePlanName(db);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Looks only at subscriptions whose PlanName is null. Live ones take WAP's
        /// OfferFriendlyName; deleted ones are not looked up in WAP and take their own subscription
        /// name instead. Once a plan name is set, later runs no longer select that row.
        /// </summary>
        private static void UpdatePlanName(ISelbeLixBillingRepository db)
        {
            try
            {
                var subscriptions = db.GetSubscriptions(s => s.PlanName == null);
                foreach (ISubscriptionData subscriptionData in subscriptions)
                {
                    if (!subscriptionData.IsDeleted)
                    {
                        //Get Plan Name from WAP
                        try
                        {
                            // Same five-minute wait and Result read as GetSubscriptionFromWap; the
                            // error logged here also includes the admin id.
                            var task = WAPAdminHelper.GetWAPHelper().GetAdminSubscription(subscriptionData.SubscriptionId);
                            task.Wait(TimeSpan.FromMinutes(5));
                            if (task.Status != TaskStatus.RanToCompletion)
                            {
                                Log.WriteError(LogSourceName, string.Format("Error fetching Subscription from WAP. SubscriptionId: {0}, UserId: {1}.\n Exception: {2}", subscriptionData.SubscriptionId, subscriptionData.AdminId, task.Exception));
                            }

                            AdminSubscription subscriptionInWap = task.Result;
                            subscriptionData.PlanName = subscriptionInWap.OfferFriendlyName;
                        }
                        catch (Exception ex)
                        {
                            string errorMsg = "Exception while fetching Plan Name from WAP. SubscriptionId: " + subscriptionData.SubscriptionId + ", UserId: " + subscriptionData.AdminId + ".\nException:\n" + ex.ToString();
                            Log.WriteError(LogSourceName, errorMsg);
                        }
                    }
                    else
                    {
                        subscriptionData.PlanName = subscriptionData.SubscriptionName;
                    }
                }
                // One save for all plan names; if that save throws, the outer catch logs it.
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                string errorMsg = "Exception while fetching Plan Name from WAP.\nException:\n{0}";
                Log.WriteError(LogSourceName, errorMsg, ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes the stored base CSP offers at most once per UTC day. It reads the
        /// CSPOffersUpdatedTime setting, fetches the offers for the configured market from the
        /// managed API, maps each one to CspOfferOut, and passes the list to UpdateCspOffers, which
        /// inserts only offers not yet stored. The timestamp changes only after that insert
        /// succeeds, so a failed fetch or insert is retried on the next run.
        /// </summary>
        private async void UpdatingCspOffers()
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                // Every app setting is loaded once; CspSettings and the timestamp row both come
                // from this list, and that row is the one changed and saved at the end.
                var appSettings = db.GetAppSettings();
                var reader = new SettingsReader(appSettings);
                CspSettings _cspSettings = new CspSettings(reader);
                var updatedTimeSetting = appSettings.FirstOrDefault(setting => setting.Group == "Csp" && setting.Key == "CSPOffersUpdatedTime");
                //skip if the offers were already updated today
                try
                {
                    // Returns when the stored time falls on the current UTC day.
                    DateTime lastUpdatedTime = DateTime.Parse(updatedTimeSetting?.Value);
                    if (updatedTimeSetting != null && lastUpdatedTime.IsOfSameDay(DateTime.UtcNow))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteWarning(LogSourceName, "Error while getting last updated time. Value:" + updatedTimeSetting.Value + ".\nException:\n" + ex.ToString());
                    return;
                }
                List<CspOfferOut> cspOfferOutList = new List<CspOfferOut>();
                //get offer list from CSP
                try
                {
                    // The factory is cast to ICspRepositoryFactory, so it must implement both
                    // interfaces.
                    ManagedApiServiceProvider cspServiceProvider = new ManagedApiServiceProvider(this.RepoFactory, (ICspRepositoryFactory)this.RepoFactory);
                    var offersList = await cspServiceProvider.GetOffers(_cspSettings.Market);
                    if (offersList == null)
                    {
                        return;
                    }
                    foreach (Offer offer in offersList)
                    {
                        // Mapping receives the provider and the full offer list as well as the
                        // offer, and each mapping is awaited in turn.
                        CspOfferOut cspOffer = await ManagedApiModelHelper.MapToCspOfferOut(_cspSettings, offer, cspServiceProvider, offersList);
                        cspOfferOutList.Add(cspOffer);
                    }
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Error getting CSP offers.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                    return;
                }
                //update db with offer list
                try
                {
                    // Writes through a separate repository; see UpdateCspOffers.
                    UpdateCspOffers(cspOfferOutList);
                    // Stored with the invariant culture.
                    updatedTimeSetting.Value = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Error updating CSP offers into DB.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                    return;
                }
                db.SaveChanges();
                // Success is logged only in debug builds.
                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteInfo(LogSourceName, "Updated CSP offers into DB.\nTime:\n" + DateTime.UtcNow.ToString());
                }
            }
        }

        /// <summary>
        /// Builds CspSettings from every app setting in the given repository.
        /// </summary>
        private CspSettings GetCspSettings(ISelbeLixBillingRepository repo)
        {
            return new CspSettings(new SettingsReader(repo.GetAppSettings().ToList()));
        }

        /// <summary>
        /// Inserts each offer whose id is not yet stored, with its category, product, learn-more
        /// link, link headers, prerequisite offers and upgrade targets; offers already present are
        /// skipped and left unchanged. Each new offer is written in four committed transactions, in
        /// this order because the header rows need the link row's id.
        /// </summary>
        private void UpdateCspOffers(List<CspOfferOut> offerList)
        {
            using (var db = (ICspRepository)RepoFactory.Create())
            {
                foreach (var offer in offerList)
                {
                    string offerId = offer.Id;
                    var isOfferAlreadyAvailable = db.GetBaseOfferById(offerId);
                    var category = offer.Category;
                    var product = offer.Product;
                    var links = offer.Links;
                    // Read before the existence check, so every offer, new or not, must have
                    // LearnMore links.
                    List<KeyValuePair<string, string>> headers = offer.Links.LearnMore.Headers;

                    if (isOfferAlreadyAvailable == null)
                    {
                        //update offers
                        using (var tx = db.BeginTransaction())
                        {
                            // Base, category, product and link rows are saved and committed
                            // together.
                            db.AddBaseOffer(new BaseOfferData(offerId, offer));
                            db.AddBaseOfferCategory(new BaseOfferCategoryData(offerId, category.Id, category));
                            db.AddBaseOfferProduct(new BaseOfferProductData(offerId, product.Id, product));
                            db.AddBaseOfferLinks(new BaseOfferLinksData(offerId, links.LearnMore.Uri, links.LearnMore.Method));
                            db.SaveChanges();
                            tx.Commit();
                        }
                        using (var tx = db.BeginTransaction())
                        {
                            // The link's Id exists only after the first transaction's save, which
                            // is why headers are written in a second transaction.
                            var baseOfferLinkId = db.GetBaseOfferLinkByOfferId(offerId).Id;
                            foreach (KeyValuePair<string, string> header in headers)
                            {
                                db.AddBaseOfferLinkHeader(new BaseOfferLinkHeaderData(baseOfferLinkId, header.Key, header.Value));
                            }

                            db.SaveChanges();
                            tx.Commit();
                        }
                        using (var tx = db.BeginTransaction())
                        {
                            // Prerequisite and upgrade target ids are stored one row per id, each
                            // paired with this offer's id.
                            foreach (string preRequisiteOfferId in offer.PrerequisiteOffers)
                            {
                                db.AddPreRequisiteOffer(new PreRequisiteOfferData(offerId, preRequisiteOfferId));
                            }

                            db.SaveChanges();
                            tx.Commit();
                        }
                        using (var tx = db.BeginTransaction())
                        {
                            foreach (string offerUpgradeId in offer.UpgradeTargetOffers)
                            {
                                db.AddUpgradeTargetOffer(new UpgradeTargetOfferData(offerId, offerUpgradeId));
                            }

                            db.SaveChanges();
                            tx.Commit();
                        }
                    }
                }
            }

        }

        //Add Or Update Azure rate card into DB
        private void UpdatingAzureRateCard()
        {
            // Refreshes the CSP Azure rate card at most once per UTC day using the
            // AzureRateCardUpdatedTime setting, merging meters into the base rate card pricing
            // profile. If the merge added any meter, it stops and then starts all processors
            // through the agent command once the changes are saved.
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                var updatedTimeSetting = db.GetAppSetting("Csp", "AzureRateCardUpdatedTime");
                //skip if the rate card was already updated today
                try
                {
                    // Returns when the stored time falls on the current UTC day.
                    DateTime lastUpdatedTime = DateTime.Parse(updatedTimeSetting?.Value);
                    if (updatedTimeSetting != null && lastUpdatedTime.IsOfSameDay(DateTime.UtcNow))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteWarning(LogSourceName, "Error while getting last updated time. Value:" + updatedTimeSetting.Value + ".\nException:\n" + ex.ToString());
                    return;
                }

                AzureRateCard azureRateCard = null;
                //get Azure rate card from CSP
                try
                {
                    ManagedApiServiceProvider cspServiceProvider = new ManagedApiServiceProvider(this.RepoFactory, (ICspRepositoryFactory)this.RepoFactory);
                    // Fetched synchronously; a failure logs and returns without touching the
                    // timestamp, so the next run retries.
                    azureRateCard = cspServiceProvider.GetAzureRateCard();
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Error getting Azure Rate card from CSP.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                    return;
                }
                //update db with rate card
                try
                {
                    AddOrUpdateAzureRateCardDetails(azureRateCard, db);
                    // The timestamp is set only after the merge succeeds, and both are persisted
                    // by the save below.
                    updatedTimeSetting.Value = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Error adding Azure Rate card into DB.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                    return;
                }
                db.SaveChanges();
            }
            //if azure rate card meters got updated, shutdown and restart agent service
            if (!this.isAzureRateCardUpdated)
            {
                return;
            }

            string command = string.Empty;
            try
            {
                // Stop and start run one after the other; if stopping throws, starting is not
                // attempted.
                command = "StopAllProcessors";
                StopOrStartAllProcessors(command);
                Log.WriteInfo(LogSourceName, "Successfully stopped Agent service.");
            }
            catch (Exception ex)
            {
                string errorMsg = "Error while try to shutdown Agent service. Exception:\n" + ex.ToString();
                Log.WriteError(LogSourceName, errorMsg);
                return;
            }

            try
            {
                command = "StartAllProcessors";
                StopOrStartAllProcessors(command);
                Log.WriteInfo(LogSourceName, "Successfully restarted Agent service.");
            }
            catch (Exception ex)
            {
                string errorMsg = "Error while try to start Agent service. Exception:\n" + ex.ToString();
                Log.WriteError(LogSourceName, errorMsg);
            }
        }

        /// <summary>
        /// Finds the pricing profile whose name contains CSP-Azure-Base-RateCard. When none exists,
        /// a new CSPUsage profile is built with the rate card's locale and currency, every meter is
        /// added to it, and it is added to the repository; otherwise meters are merged into the
        /// existing profile's collection. Saving is left to the caller.
        /// </summary>
        private void AddOrUpdateAzureRateCardDetails(AzureRateCard azureRateCard, ISelbeLixBillingRepository db)
        {
            // Add or update new azure rate card meters into DB
            var rateCardMeters = azureRateCard.Meters.ToList();

            // The as-cast yields null for any other implementation, which is then treated like a
            // missing profile.
            var pricingProfile = db.ListPricingProfileData().FirstOrDefault(p => p.ProfileName.Contains("CSP-Azure-Base-RateCard")) as PricingProfileData;
            if (pricingProfile == null)
            {
                var newPricingProfile = new PricingProfileData
                {
                    ProfileName = "CSP-Azure-Base-RateCard",
                    CatalogName = "CSP-Azure-Base-RateCard",
                    PlanType = PlanTypeEnum.CSPUsage,
                    PricingProfileType = PricingProfileTypeEnum.CSPUsage,
                    Region = azureRateCard.Locale,
                    ISOCurrencySymbol = azureRateCard.Currency,
                    MeteredResourcePricing = new List<MeteredResourcePricingData>()
                };

                AddOrUpdateAzureRateCardMeters(newPricingProfile, rateCardMeters, true, db);
                db.Add(newPricingProfile);
            }
            else
            {
                AddOrUpdateAzureRateCardMeters(pricingProfile, rateCardMeters, false, db);
            }
        }

        /// <summary>
        /// Merges incoming meters into a profile's metered prices as dated rows; a row is current
        /// when its end date equals SqlDateTime.MaxValue. A meter is written when isAdd is true,
        /// when no current row matches its id case-insensitively, or when the current row's start
        /// date differs from the meter's EffectiveDate. Matching current rows are then ended at the
        /// new effective date and one open-ended row per price tier is added. Meters whose current
        /// row starts on the same date are left alone, and isAzureRateCardUpdated ends true if any
        /// meter was written.
        /// </summary>
        private void AddOrUpdateAzureRateCardMeters(PricingProfileData newPricingProfile, List<AzureMeter> newRateCardMeters, bool isAdd, ISelbeLixBillingRepository db)
        {
            this.isAzureRateCardUpdated = false;

            // Looked up by exact name, whereas the caller matched by Contains; existing rows are
            // taken from this profile.
            var existingProfile = db.GetPricingProfiles(m => m.ProfileName == "CSP-Azure-Base-RateCard").FirstOrDefault();
            var existingMeters = existingProfile?.GetMeteredResourcePricing().ToList();

            //before adding meters to db, end the existing meters at the new meter's effective date
            //compare both meters and if meters are same no need to update the existing meters and add new meters
            foreach (var meter in newRateCardMeters)
            {
                //updating date time to min value in order to saved into DB successfully
                if (meter.EffectiveDate < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    meter.EffectiveDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                }

                // Current rows for the same meter id, compared ignoring case since stored names
                // are upper-cased.
                var existingMeterId = existingMeters?.Where(mr => mr.MeteredResourceName.ToLower() == meter.Id.ToLower() && 
                                                        mr.EffectiveEndDate == System.Data.SqlTypes.SqlDateTime.MaxValue.Value).ToList();
                //existing meter count will be always 1 as we update the Effective end date of the existing meter every time there is an update
                if (isAdd ||                                                              //add a new meter for first time
                    !(existingMeterId?.Count > 0) ||                                           //there is not profile present corresponding to the new meter in db
                    existingMeterId.First().EffectiveStartDate != meter.EffectiveDate)  //the incoming profile meter is different from existing meter
                {
                    // All current rows of the meter, one per tier, are ended at the new start
                    // date, so old and new prices meet without a gap.
                    if (existingMeterId?.Count > 0) //end existing meter at the new meter's effective date in db
                    {
                        existingMeterId.ForEach(lm => { lm.EffectiveEndDate = meter.EffectiveDate; });
                    }

                    // Tiers are taken in the order meter.Rates yields them; each key is a tier's
                    // lower bound and the next key its upper bound.
                    var rates = new List<KeyValuePair<decimal, decimal>>(meter.Rates);
                    string conditionsExp = string.Empty;
                    for (int i = 0; i < rates.Count; i++)
                    {
                        // Example for meter id m with tiers at 0 and 100: the first row gets "m >=
                        // 0 && m < 100" and the last gets "m >= 100" with no upper bound.
                        if (rates.Count > i + 1)
                        {
                            conditionsExp = $"{meter.Id} >= {rates[i].Key} && {meter.Id} < {rates[i + 1].Key}";
                        }
                        else
                        {
                            conditionsExp = $"{meter.Id} >= {rates[i].Key}";
                        }
                        // Tier rate times 24 times 30, e.g. 0.01 becomes 7.2; the included
                        // quantity is copied unchanged as monthly credits.
                        decimal rate = rates[i].Value * 24 * 30; //Calculating per month price
                        double creditsInMonth = (double)meter.IncludedQuantity;
                        // The stored name is upper-cased while the condition expression keeps the
                        // meter id as received; the display name joins name and category with no
                        // separator.
                        MeteredResourcePricingData meteredPriceInfo = new MeteredResourcePricingData
                        {
                            ProviderName = "selbelix-csp",
                            ServiceType = "CSPUsage",
                            MeteredResourceName = meter.Id.ToUpper(),
                            MeteredResourceDisplayName = meter.Name + meter.Category,
                            MonthlyUnitPrice = rate,
                            UnitDisplayName = meter.Unit,
                            UnitMultiplierFormula = "1",
                            MonthlyUnitCredits = creditsInMonth,
                            ConditionsExpression = conditionsExp,
                            Region = "default",
                            EffectiveStartDate = meter.EffectiveDate,
                            EffectiveEndDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value,
                            IsCollectionEnabled = true
                        };

                        // Added to the profile's collection only; nothing is saved here.
                        newPricingProfile.MeteredResourcePricing.Add(meteredPriceInfo);
                    }
                    //mark that at least one new meter was added, so that the agent service is restarted
                    this.isAzureRateCardUpdated = true;
                }
            }
        }

        //Updating customer subscriptions
        private void UpdateCspCustomerSubscriptions()
        {
            // Gathers the subscriptions of every CSP customer profile, then writes them all in one
            // AddOrUpdateCspCustomerSubscriptions call and updates the license purchase log. If
            // fetching any single customer fails, the method logs and returns before writing
            // anything for anyone.
            List<CspCustomerSubscriptionsIn> customerSubscriptionList = new List<CspCustomerSubscriptionsIn>();
            ManagedApiServiceProvider cspServiceProvider = null;
            List<CspCustomerProfileOut> customerProfiles;
            try
            {
               cspServiceProvider = new ManagedApiServiceProvider(this.RepoFactory, (ICspRepositoryFactory)this.RepoFactory);
            }
            catch(Exception ex)
            {
                // Only the wording of the logged message depends on the build; both paths log the
                // exception and return.
                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    string errorMsg = string.Format("Error initializing ManagedApiServiceProvider.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                }
                else
                {
                    string errorMsg = string.Format("Unable to update CSP Customer Subscriptions.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                }
                return;
            }

            // Not inside a try here, so a failure listing profiles reaches DoProcessing's catch.
            customerProfiles = cspServiceProvider.GetAllCustomerProfiles();
            
            foreach (CspCustomerProfileOut customer in customerProfiles)
            {
                List<CspCustomerSubscriptionsIn> customerSubscriptions = new List<CspCustomerSubscriptionsIn>();
                string customerId = customer.TenantId;
                // The customer's first name is used as the customer name on each of its rows.
                string customerName = customer.FirstName;
                try
                {
                    customerSubscriptions = FetchCspCustomerSubscriptions(cspServiceProvider, customerId, customerName);
                    customerSubscriptionList.AddRange(customerSubscriptions);
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Error fetching CSP Customer Subscriptions.\nException:\n{0}", ex.ToString());
                    Log.WriteError(LogSourceName, errorMsg);
                    return;
                }
            }
            try
            {
                cspServiceProvider.AddOrUpdateCspCustomerSubscriptions(customerSubscriptionList);
                // Fetches each customer's subscriptions a second time; see
                // UpdateCspCustomerLicensePurchaseLog.
                UpdateCspCustomerLicensePurchaseLog(cspServiceProvider, customerProfiles);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format("Error updating CSP Customer Subscriptions.\nException:\n{0}", ex.ToString());
                Log.WriteError(LogSourceName, errorMsg);
            }


        }

        /// <summary>
        /// Fetches one customer's subscriptions, logs the count in debug builds and converts them
        /// to input rows.
        /// </summary>
        private List<CspCustomerSubscriptionsIn> FetchCspCustomerSubscriptions(ManagedApiServiceProvider cspServiceProvider, string customerId, string customerName)
        {
            var customerSubscriptionsList = cspServiceProvider.GetCustomerSubscriptions(customerId);
            if (BillingBuildConfigurationHelper.IsDebug())
            {
                Log.WriteInfo(LogSourceName, string.Format("Subscriptionlist Count :{0} for id: {1}", customerSubscriptionsList.Count, customerId));
            }
            return ConstructCspCustomerSubscriptions(customerId, customerName, customerSubscriptionsList);
        }

        /// <summary>
        /// Executes the agent command and, while the result reports CompletedAsync, keeps asking
        /// for the async result with the returned state, with no pause between calls. Any other
        /// status ends the loop and is not inspected further.
        /// </summary>
        private void StopOrStartAllProcessors(string commandName)
        {
            var command = new BillingAgentCommandOp(new JsonParameters())
            {
                CommandName = commandName
            };
            var opResult = command.Execute();

            while (opResult.ResultStatus == OperationResultStatus.CompletedAsync)
            {
                opResult = command.GetAsyncResult(opResult.AsyncState);
            }
        }

        /// <summary>
        /// Copies each CSP subscription into an input row tagged with the customer's id and name;
        /// the subscription Id becomes OfferSubscriptionId and CreationDate becomes CreatedDate. An
        /// empty list gives an empty result.
        /// </summary>
        private List<CspCustomerSubscriptionsIn> ConstructCspCustomerSubscriptions(string customerId, string customerName, List<CspSubscriptionOut> customerSubscriptionsList)
        {
            List<CspCustomerSubscriptionsIn> cspCustomerSubscriptionsList = new List<CspCustomerSubscriptionsIn>();

            foreach (var item in customerSubscriptionsList)
            {
                CspCustomerSubscriptionsIn azureCustomerSubscription = new CspCustomerSubscriptionsIn
                {
                    CustomerId = customerId,
                    CustomerName = customerName,
                    OfferSubscriptionId = item.Id,
                    OfferId = item.OfferId,
                    OfferName = item.OfferName,
                    FriendlyName = item.FriendlyName,
                    UnitType = item.UnitType,
                    Quantity = item.Quantity,
                    Status = item.Status,
                    BillingType = item.BillingType,
                    PartnerId = item.PartnerId,
                    CreatedDate = item.CreationDate,
                    CommitmentEndDate = item.CommitmentEndDate,
                    EffectiveStartDate = item.EffectiveStartDate
                };
                cspCustomerSubscriptionsList.Add(azureCustomerSubscription);
            }


            return cspCustomerSubscriptionsList;
        }

        /// <summary>
        /// Fills billing subscription names from Azure Stack display names. Mas builds touch only
        /// subscriptions still named "Azure Stack", taking the display name of the Azure Stack
        /// subscription with the same id, or keeping "Azure Stack" if none matches. Hybr builds map
        /// each Azure Stack subscription id to a billing subscription id through the stored
        /// mapping, falling back to the same id, and give that subscription the display name.
        /// Nothing happens when the Azure Stack list is empty, e.g. with no admin endpoint set.
        /// </summary>
        private async Task SyncSubscriptionNameForAzsSubscriptions()
        {
            List<AzureStackSubscriptionInfo> azsSubList = await GetAzureStackSubscriptions();
            if (azsSubList.Any())
            {
                using (var db = this.RepoFactory.Create())
                {
                    //For MAS
                    if (BillingBuildConfigurationHelper.IsMas())
                    {
                        //fetch which subscription has name as azure stack and update it with the actual subscription name from co-admin console
                        List<ISubscriptionData> subscriptions = db.GetSubscriptions(s => s.SubscriptionName == "Azure Stack").ToList();
                        foreach (ISubscriptionData sub in subscriptions)
                        {
                            string subscriptionName = azsSubList.FirstOrDefault(s => s.subscriptionId == sub.SubscriptionId)?.displayName ??
                                                                      "Azure Stack";
                            sub.SubscriptionName = subscriptionName;
                        }
                        db.SaveChanges();
                    }
                    //For Hybr
                    else if (BillingBuildConfigurationHelper.IsHybr())
                    {
                        //fetch all offer and plan mapping from DB for Subscriptions into a dictionary object
                        var OfferAndPlansMap = new SubscriptionMapperRepository(db).GetAllSubscriptionMappingDictionary();
                        // A null or empty mapping skips the whole update, even for ids that would
                        // have matched directly.
                        if (!OfferAndPlansMap.IsNullOrEmpty())
                        {
                            //update display name in the subscription table for each and every azs subscription
                            foreach (var azsSub in azsSubList)
                            {
                                string azStackSubscriptionId = azsSub.subscriptionId;
                                // Unmapped ids are tried as billing subscription ids themselves.
                                string azureBillingSubscriptionId = OfferAndPlansMap.ContainsKey(azStackSubscriptionId) ? OfferAndPlansMap[azStackSubscriptionId] : azStackSubscriptionId;
                                if (!azureBillingSubscriptionId.IsNullOrEmpty())
                                {
                                    ISubscriptionData sub = db.GetSubscriptionById(azureBillingSubscriptionId);
                                    if (sub != null)
                                    {
                                        sub.SubscriptionName = azsSub.displayName;
                                    }
                                }
                            }
                            db.SaveChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates billing subscriptions for Azure Stack subscriptions whose offer has a base plan
        /// carrying a billing quota. For each subscription it reads the offer, then each base plan,
        /// takes the plan's first quota id containing AdminBillingServiceProviderName and parses
        /// its number. Each plan with a non-zero number leads to a CreateBillingSubscription call,
        /// which skips subscriptions already stored; all requests are awaited one after another.
        /// </summary>
        private async Task SyncAzureStackSubscriptions()
        {
            List<AzureStackSubscriptionInfo> azsSubList = await GetAzureStackSubscriptions();
            if (azsSubList.Any())
            {
                Log.WriteInfo(LogSourceName, "Synching Azure Stack subscriptions initiated");
                foreach (var azsSub in azsSubList)
                {
                    //1. get offer
                    AzureStackOffer azsOffer = await GetAzureStackOffer(azsSub.offerId);

                    //2. Get all baseplans
                    List<string> azsOfferBasePlans = azsOffer.properties.basePlanIds;
                    foreach (string basePlanId in azsOfferBasePlans)
                    {
                        //3. Find CA quota id
                        AzureStackPlan azsPlan = await GetAzureStackPlan(basePlanId);
                        // Only the first matching quota per plan is used.
                        string quotaString = azsPlan.properties.quotaIds
                            .FirstOrDefault(q => q.Contains(AdminBillingServiceProviderName));
                        // Zero means this plan carries no billing quota.
                        int quotaId = GetBillingQuotaId(quotaString);

                        //4. Create billing subscription (only those who has CA quota id)
                        if (quotaId != 0)
                        {
                            await CreateBillingSubscription(azsSub, quotaId);
                        }
                    }
                }
                Log.WriteInfo(LogSourceName, "Synching Azure Stack subscriptions completed");
            }
        }

        /// <summary>
        /// Builds a WapSubscription carrying the quota's pricing profile id and the quota id as
        /// quota settings, and asks the admin API to create it only when the database has no
        /// subscription with that id. A missing display name becomes "Azure Stack", the name
        /// SyncSubscriptionNameForAzsSubscriptions later replaces in Mas builds. API errors are
        /// logged with owner, name and id.
        /// </summary>
        private async Task CreateBillingSubscription(AzureStackSubscriptionInfo azsSub, int billingQuotaId)
        {
            using (var db = this.RepoFactory.Create())
            {
                var quotaRepository = new QuotaRepository(db);
                BillingQuotaSettings quotaSettings = quotaRepository.GetBillingQuotaSettingsById(billingQuotaId);

                List<QuotaSetting> quotaSettingsList = new List<QuotaSetting>()
                {
                    new QuotaSetting()
                    {
                        // PricingProfileId is read through .Value, so the quota must have one set.
                        Key = "PricingProfileId",
                        Value = quotaSettings.PricingProfileId.Value.ToString()
                    },
                    new QuotaSetting()
                    {
                        Key = "QuotaId",
                        Value = billingQuotaId.ToString()
                    }
                };

                // The owner of the Azure Stack subscription becomes the billing subscription's
                // admin.
                WapSubscription subscription = new WapSubscription
                {
                    SubscriptionId = azsSub.subscriptionId,
                    SubscriptionName = azsSub.displayName ?? "Azure Stack",
                    AdminId = azsSub.owner,
                    QuotaSettings = quotaSettingsList
                };

                try
                {
                    if (db.GetSubscriptionById(subscription.SubscriptionId) == null)
                    {
                        await this._adminClient.AddSubscriptionAsync(subscription); //Create billing subscription
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = "Exception while requesting Billing API sevice to create subscription: " +
                              "\nOwner: " + subscription.AdminId + ", Subscription name: " + subscription.SubscriptionName +
                              ", Subscription Id: " + subscription.SubscriptionId + "." +
                              string.Format("\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, errorMsg);
                }
            }
        }

        /// <summary>
        /// Takes the text after the last '/' and before the first '-', then parses it. Example: a
        /// quota id ending in /12-abc gives 12. Null or empty input returns 0, which the caller
        /// treats as no billing quota.
        /// </summary>
        private int GetBillingQuotaId(string quotaString)
        {
            int quotaId = 0;
            if (quotaString.IsNullOrEmpty()) return quotaId;
            quotaId =  quotaString.Split('/').Last().Split('-').FirstOrDefault().TryParseInt();
            return quotaId;
        }

        /// <summary>
        /// Sends a GET to the given URL with a fresh Azure Stack bearer token and returns the body
        /// read as UTF-8. Any failure while requesting or reading is logged and returns null
        /// instead of throwing; getting the token happens before the try, so its errors propagate.
        /// </summary>
        private async Task<string> GetResponseAsync(string requestUrl)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestUrl);
            string response = string.Empty;
            string accessToken = GetAzureStackAccessToken();
            request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
            request.ContentType = "application/json";

            try
            {
                HttpWebResponse responseObject = (HttpWebResponse)await request.GetResponseAsync();
                var reader = new StreamReader(responseObject.GetResponseStream(), Encoding.UTF8);
                response = reader.ReadToEnd();
                responseObject.Close();
                reader.Close();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Error getting response. \n" + ex.ToString());
                return null;
            }
            return response;
        }
        /// <summary>
        /// Builds a new connection from the stored credentials and requests a token on each call,
        /// so every request gets its own token.
        /// </summary>
        private string GetAzureStackAccessToken()
        {
            AzureStackConnection azureStackCon = new AzureStackConnection();
            azureStackCon.Initialize(_tenantId, _applicationId, _tenantAuthorityUrl,
                _certificateThumbprint, _tokenRequestResourceUrl, this._isAdfs);

            return azureStackCon.GetToken();
        }
        /// <summary>
        /// Lists Azure Stack subscriptions through the admin ARM endpoint under the admin
        /// subscription and the subscriptions provider path; returns an empty list when no endpoint
        /// is set, which makes both sync jobs do nothing.
        /// </summary>
        private async Task<List<AzureStackSubscriptionInfo>> GetAzureStackSubscriptions()
        {

            if (_adminArmEndpoint.IsNullOrEmpty())
            {
                return new List<AzureStackSubscriptionInfo>();
            }
            string url = _adminArmEndpoint + "/subscriptions/" + _defaultProviderSubId + "/providers/" + 
                AdminSubscriptionServiceProviderName + "/subscriptions?" + azsApiVersionString;
            string result = await GetResponseAsync(url);
            return JsonConvert.DeserializeObject<AzureStackSubscriptionInfoList>(result).value;
        }
        /// <summary>
        /// The offer id is appended as a path below the admin endpoint; with no endpoint an empty
        /// offer is returned.
        /// </summary>
        private async Task<AzureStackOffer> GetAzureStackOffer(string offerId)
        {
            if (_adminArmEndpoint.IsNullOrEmpty())
            {
                return new AzureStackOffer();
            }

            string url = _adminArmEndpoint + "/" + offerId + "/?" + azsApiVersionString;
            string result = await GetResponseAsync(url);
            return JsonConvert.DeserializeObject<AzureStackOffer>(result);
        }

        /// <summary>
        /// Same pattern as GetAzureStackOffer, for a plan id taken from an offer's base plans.
        /// </summary>
        private async Task<AzureStackPlan> GetAzureStackPlan(string planId)
        {
            if (_adminArmEndpoint.IsNullOrEmpty())
            {
                return new AzureStackPlan();
            }

            string url = _adminArmEndpoint + "/" + planId + "/?" + azsApiVersionString;
            string result = await GetResponseAsync(url);
            return JsonConvert.DeserializeObject<AzureStackPlan>(result);
        }

        /// <summary>
        /// Recomputes billing history for the last UpdateBillingHistoryForMonths months, 3 when the
        /// setting is missing or unreadable, plus the current month. It configures the static
        /// BillingHistoryCalculator, computes each cycle, stores non-null results through
        /// BillingHistoryRepository and commits everything in one transaction at the end. A failing
        /// cycle is logged and skipped while the others are still saved.
        /// </summary>
        private void UpdateBillingHistory()
        {
            using (var db = this.RepoFactory.Create())
            {
                IAppSettingData updateBillingHistoryIntervalSetting = db.GetAppSetting("GeneralTasksProcessor", "UpdateBillingHistoryForMonths");
                int intervalInMonth = updateBillingHistoryIntervalSetting == null ? 3 
                    : updateBillingHistoryIntervalSetting.Value.TryParseInt(3);

                // Get last months (or until last summary date if it is recent) including current month
                List<BillingCyclePeriod> billingCycles = GetBillingCycles(intervalInMonth);

                // Calculate Billing history
                BillingHistoryCalculator.IsForTenant = false;
                // Static fields shared by every user of BillingHistoryCalculator; they must be set
                // before computing, and the cast requires the repository to be a BillingDbContext.
                BillingHistoryCalculator.DbContext = (BillingDbContext)db;

                using (var transaction = db.BeginTransaction())
                {
                    foreach (BillingCyclePeriod billingCycle in billingCycles)
                    {
                        DateTime cycleStartDate = billingCycle.StartDate;
                        // Only year and month are passed; the period's end date and IsCurrent flag
                        // are not used here.
                        BillingCyclePeriodInput billingData = new BillingCyclePeriodInput
                        {
                            Year = cycleStartDate.Year,
                            Month = cycleStartDate.Month,
                            IsIncludeAllSubscriptions = false
                        };
                        try
                        {
                            BillingUsageSummaryListOut billingUsageSummaryList =
                                BillingHistoryCalculator.ComputeBillingHistoriesForCycle(billingData);
                            if (billingUsageSummaryList != null)
                            {
                                new BillingHistoryRepository(db).AddOrUpdateBillingHistoryForCycle(billingUsageSummaryList,
                                    billingData);
                            }
                            else
                            {
                                Log.WriteWarning(LogSourceName, string.Format("Billing history for Month:{0} and Year:{1} is empty",
                                    billingData.Month, billingData.Year));
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorMsg = string.Format("Exception while computing billing history for Month:{0} and Year:{1} ", billingData.Month, billingData.Year)
                                + "\nException:\n" + ex.ToString();
                            Log.WriteError(LogSourceName, errorMsg);
                        }
                    }
                    // Save and commit happen once for all cycles.
                    try
                    {
                        db.SaveChanges();
                        transaction.Commit();
                    }
                    catch (DbEntityValidationException ex)
                    {
                        // Each validation message becomes an InvalidOperationException wrapping
                        // the previous one, so the logged chain lists every entity and message
                        // with the last error outermost. Other save errors are not caught here and
                        // reach DoProcessing.
                        Exception wrappedException = ex;
                        foreach (var entityValidationError in ex.EntityValidationErrors)
                        {
                            foreach (var subEntityValidationError in entityValidationError.ValidationErrors)
                            {
                                wrappedException = new InvalidOperationException(
                                    $"{entityValidationError.Entry.Entity.ToString()}:{subEntityValidationError.ErrorMessage}",
                                    wrappedException);
                            }
                        }
                        Log.WriteError(LogSourceName, "Exception while saving billing history. \nException:\n" + wrappedException.ToString());
                    }
                }//end transaction
            }
        }

        /// <summary>
        /// Builds one period per month returned by GetMonthsTillCurrent, which receives the
        /// earliest billing history date and pastMonths. The end date adds the month's length minus
        /// one day, so a period starting on the 1st of a 30-day month ends on the 30th. A period is
        /// current when its start equals GetCurrentMonth, and both dates pass through
        /// ConsiderAsUtcTime.
        /// </summary>
        private List<BillingCyclePeriod> GetBillingCycles(int pastMonths = 3)
        {
            List<BillingCyclePeriod> billingCycles = new List<BillingCyclePeriod>();
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                // Get the earliest date in billing history and compare it with the past months + current month,
                // if it is further back then consider that range, otherwise consider past months + current month
                var latestDate = db.GetEarliestDateInBillingHistory();

                // Fetching past months + current month
                List<DateTime> monthsDateTimes = db.GetMonthsTillCurrent(latestDate, pastMonths); 
                DateTime currentMonth = db.GetCurrentMonth();

                foreach (var cycleDate in monthsDateTimes)
                {
                    DateTime cycleEndDate = cycleDate.AddDays(DateTime.DaysInMonth(cycleDate.Year, cycleDate.Month) - 1);
                    billingCycles.Add(new BillingCyclePeriod
                    {
                        IsCurrent = cycleDate == currentMonth,
                        StartDate = cycleDate.ConsiderAsUtcTime(),
                        EndDate = cycleEndDate.ConsiderAsUtcTime()
                    });
                }
            }
            return billingCycles;
        }

        /// <summary>
        /// For each customer, fetches the subscriptions again and records them in the license log
        /// together with the profile's subscription id, tenant id and WAP user id.
        /// </summary>
        private void UpdateCspCustomerLicensePurchaseLog(ManagedApiServiceProvider cspServiceProvider, List<CspCustomerProfileOut> cspCustomerProfiles)
        {
            foreach (var customerProfile in cspCustomerProfiles)
            {
                List<CspSubscriptionOut> customerSubscriptions = cspServiceProvider.GetCustomerSubscriptions(customerProfile.TenantId);
                var custId = customerProfile.TenantId;
                var subscriptionId = customerProfile.SubscriptionId;
                var wapUserId = customerProfile.WapUserId;
                cspServiceProvider.AddOrUpdateCustomerSubscriptionsInLicenseLog(customerSubscriptions, subscriptionId, custId, wapUserId);
            }
        }
    }

}
