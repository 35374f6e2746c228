/*
 * Turns license purchase log entries into hourly usage records for the CSP license service type,
 * with one record per overlapping license for each subscription and each closed hour. DoProcessing
 * goes on only when LicenseHelper reports the CSP license as enabled. Generate then works out the
 * hours to cover from the stored last processed time and a configured lookback window. For each
 * hour, GenerateUsageRecordsForTime asks GetRawUsageRecordData for every eligible subscription's
 * overlapping purchase logs, then saves the records along with the subscription's new last
 * processed hour, all through the one repository opened in Generate.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class CspLicenseLogProcessor : BillingJobProcessorBase
    {
        public static readonly string LogSourceName = "CspLicenseLogProcessor";

        private readonly CspLicenseLogProcessorSettings _settings;
        private readonly CoreSettings _coreSettings;
        private int _numberOfDaysOfUsage;

        public CspLicenseLogProcessor(
            CspLicenseLogProcessorSettings settings,
            CoreSettings coreSettings,
            string instanceIdentifier,
            IStateManager stateManager,
            IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _coreSettings = coreSettings;

            // The setting arrives as a string, so a non-numeric value fails here at construction
            // rather than during a run.
            if (!Int32.TryParse(_settings.NumberOfDaysOfUsage, out _numberOfDaysOfUsage))
            {
                throw new ArgumentException("NumberOfDaysOfUsage is invalid.");
            }
        }

        internal override async Task<bool> DoProcessing()
        {
            // When the license check fails nothing is processed, and the error is logged only in a
            // WAP debug build; otherwise the skip is silent.
            if (!LicenseHelper.IsCSPLicenseEnabled(_coreSettings))
            {
                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    Log.WriteError(LogSourceName, "CSP License is not enabled or expired. Records related to CSP will not be processed.");
                }
                return await Task.FromResult<bool>(false);
            }
            this.Generate();
            return await Task.FromResult<bool>(false);
        }

        private void Generate()
        {
            using (ISelbeLixBillingRepository db = RepoFactory.Create())
            {
                DateTime timeNow = DateTime.UtcNow.Trim(TimeSpan.TicksPerHour);

                DateTime? lastProcessedCspLicenseTime = db.GetLastProcessedCspLicenseTime();
                DateTime firstProcessTimeAllowed = timeNow.AddDays(-_numberOfDaysOfUsage);
                // Resume one hour after the last processed hour, or start at the lookback limit
                // when nothing has been processed yet. Example: last processed 10:00 with timeNow
                // 14:00 gives timeStart 11:00, provided that is inside the window.
                DateTime timeStart = lastProcessedCspLicenseTime != null ? lastProcessedCspLicenseTime.Value.AddHours(1) : firstProcessTimeAllowed;

                if (timeStart < firstProcessTimeAllowed)
                {
                    // we do not process data more than configured days ago since mapping may not be good
                    timeStart = firstProcessTimeAllowed;
                }

                // process till end of previous hour since current hour is still open
                DateTime endTime = timeNow.AddHours(-1);

                // Continuing the example, endTime is 13:00, so the loop handles the hours starting
                // 11:00 and 12:00 and leaves 13:00 for a later run. A failure in one hour is
                // logged and the next hour is still attempted.
                for (DateTime time = timeStart; time < endTime; time = time.AddHours(1))
                {
                    try
                    {
                        this.GenerateUsageRecordsForTime(db, time);
                    }
                    catch (Exception e)
                    {
                        string errorMessage = string.Format("Error writing usage data: {0}", e);
                        Log.WriteError(LogSourceName, errorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// The subscription filter skips those already written for this hour or later, so rerunning
        /// an hour adds no duplicates for them. ToList loads the subscriptions before the loop,
        /// whose SaveChanges calls modify them.
        /// </summary>
        private void GenerateUsageRecordsForTime(ISelbeLixBillingRepository db, DateTime theUtcHourToProcess)
        {
            // For each subscription, generate CSP usage event

            // Generate the records by processing by subscription
            foreach (ISubscriptionData subscription in db.GetSubscriptions(s => !s.IsDeleted
                && (s.LastProcessedCspLicenseTime == null || s.LastProcessedCspLicenseTime < theUtcHourToProcess)).ToList())
            {
                var usageRawEventsForHour = new System.Collections.Generic.List<UsageRecordData>();

                DateTime timeStart = theUtcHourToProcess;
                DateTime timeEnd = timeStart.AddHours(1);

                try
                {
                    // If this fetch throws, the list stays empty, so nothing is saved for this
                    // subscription and its last processed time does not move.
                    var cspRawUsageData = this.GetRawUsageRecordData(db, subscription.SubscriptionId, timeStart, timeEnd);
                    if (cspRawUsageData.Count > 0)
                    {
                        usageRawEventsForHour.AddRange(cspRawUsageData);
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format("Exception while generating Csp raw usage records for subscription id: {0}\nException:\n{1}", subscription.SubscriptionId, e.ToString());
                    Log.WriteError(LogSourceName, errorMessage);
                }

                try
                {
                    // A subscription with no overlapping logs gets no records and keeps its
                    // earlier LastProcessedCspLicenseTime, so the filter above offers it again for
                    // each later hour.
                    if (usageRawEventsForHour.Count > 0)
                    {
                        db.AddUsageRecords(usageRawEventsForHour);

                        // also update last processed time of the subscription
                        subscription.LastProcessedCspLicenseTime = theUtcHourToProcess;
                        db.SaveChanges();
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format("Exception while saving Csp raw usage records to DB for subscription id: {0}\nException:\n{1}", subscription.SubscriptionId, e.ToString());
                    Log.WriteError(LogSourceName, errorMessage);
                }
            }
        }

        /// <summary>
        /// Selects logs that overlap the hour: started before timeEnd and either open-ended or
        /// ending at or after timeStart. Example: for 11:00 to 12:00, a log from 09:30 to 11:15
        /// matches, as does one ending exactly at 11:00; one starting at 12:00 does not.
        /// </summary>
        private List<UsageRecordData> GetRawUsageRecordData(ISelbeLixBillingRepository db, string subscriptionId, DateTime timeStart, DateTime timeEnd)
        {
            // Get all license purchase logs for each subscription
            var purchaseLogs = db.GetLicensePurchaseLog(l => l.SubscriptionId == subscriptionId
                && l.LicenseStartTime < timeEnd
                && (l.LicenseEndTime == null || l.LicenseEndTime >= timeStart)).ToList();

            // Add the records to usage table
            List<UsageRecordData> rawUsageRecords = new List<UsageRecordData>();
            foreach (var purchaseLog in purchaseLogs)
            {
                // Each matching log yields one record spanning the whole hour, even when the
                // license covers only part of it, with Properties and Resources copied from the
                // log.
                UsageRecordData usageRecord = new UsageRecordData()
                {
                    SubscriptionId = subscriptionId,
                    ExternalRecordId = "-1",
                    ProviderName = "selbelix-csp",
                    ServiceType = "CSPLicense",
                    Properties = purchaseLog.Properties,
                    Resources = purchaseLog.Resources,
                    StartTime = timeStart,
                    EndTime = timeEnd,
                    CreatedTime = DateTime.UtcNow,
                    IsProcessed = false,
                    UsageSourceString = UsageSourceEnum.LicenseGenerator.ToString(),
                };

                rawUsageRecords.Add(usageRecord);
            }

            return rawUsageRecords;
        }
    }
}
