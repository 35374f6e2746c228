/*
 * Purges old usage records on every run, then generates hourly billing usage records for
 * subscriptions. Generate resumes after the last processed billing hour, never earlier than four
 * hours before dtNow, and processes each hour whose start is more than 90 minutes past. For each
 * hour, VM usage is created per subscription, saving records, an audit entry and the
 * subscription's processed time together. That loop also collects the subscriptions that qualify
 * for backup and storage billing, and the collected lists are then handled in two batch passes
 * with their own saves and error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine.Usage;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.License;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    public class UsageAggregatorScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Set once in the static constructor, so a changed setting takes effect only after a
        /// restart.
        /// </summary>
        private static readonly TimeSpan Interval;

        static UsageAggregatorScheduledTask()
        {
            var intervalMin = 20.0;
            // TryParse sets the out value to 0 when the setting is missing or unparsable, so the
            // default of 20 must be restored explicitly.
            if (!Double.TryParse(Utils.TryGetAppSetting("UsageScheduledTaskTimerInterval", ""), out intervalMin))
            {
                intervalMin = 20.0;
            }
            // Minutes are converted through seconds; a setting of 7.5 gives 450 seconds.
            UsageAggregatorScheduledTask.Interval = TimeSpan.FromSeconds(intervalMin * 60);
        }

        public UsageAggregatorScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "UsageAggregatorScheduledTask", Interval)
        { }

        /// <summary>
        /// Purge runs before Generate on each run, and each uses its own repository context.
        /// </summary>
        public override void DoProcess()
        {
            if (Utils.IsDemoMode)
            {
                // return if running under demo mode - no UT
                return;
            }
            Purge();
            Generate();
        }

        private void Generate()
        {
            using (IVConnectRepository context = GetDataContext())
            {
                DateTime dtNow = DateTime.UtcNow.Trim(TimeSpan.TicksPerHour);
                DateTime? lastUsageProcessedHourUtc = context.GetLastProcessedBillingUsageTime();
                // Lower bound for the start hour, four hours before dtNow, so after a long outage
                // at most about four hours are back-filled.
                DateTime aDayAgoUTC = dtNow.AddHours(-4);
                // Resumes with the hour after the last one processed; with no processed time yet
                // it starts at the lower bound.
                DateTime startHourUtc = lastUsageProcessedHourUtc.HasValue ? lastUsageProcessedHourUtc.Value.AddHours(1) : aDayAgoUTC;
                if (startHourUtc < aDayAgoUTC)
                {
                    startHourUtc = aDayAgoUTC;
                }
                // An hour is processed only once 90 minutes have passed since its start, i.e. 30
                // minutes after it ends. Example: the 10:00 hour is processed on the first run
                // after 11:30 UTC.
                while (startHourUtc.AddMinutes(90) < DateTime.UtcNow)
                {
                    try
                    {
                        // A failing hour is logged and skipped so later hours still run;
                        // per-subscription processed times decide what a later run picks up.
                        GenerateUsageRecordsForTime(context, startHourUtc);
                    }
                    catch (Exception ex)
                    {
                        EventLogLogger.LogError("Error writing usage data: {0}", ex);
                    }
                    startHourUtc = startHourUtc.AddHours(1);
                    //// Look for updates till 1 and half hour have passed after the process for an hour
                }
            }
        }

        private void Purge()
        {
            using (IVConnectRepository context = GetDataContext())
            {
                context.PurgeUsageRecords();
            }
        }

        /// <summary>
        /// Writes billing records for one hour window. VM records and audit entries are saved per
        /// subscription, so one subscription's failure does not block the others, whereas backup
        /// and storage records are saved in one batch each for all qualifying subscriptions.
        /// </summary>
        private void GenerateUsageRecordsForTime(IVConnectRepository context, DateTime theUtcHourToProcess)
        {            
            // Subscriptions already processed for this hour or later are skipped, so repeating an
            // hour does not duplicate their VM records.
            List<SubscriptionData> subscriptions = context.Subscriptions.Where(s => !s.IsDeleted && (
                s.LastProcessedUsageTime == null || s.LastProcessedUsageTime < theUtcHourToProcess)).ToList();

            // Meter and property names are loaded once per hour and shared by every subscription's
            // VM generator.
            List<string> definedMeters = context.GetBillingMeterNames();
            List<string> definedProperties = context.GetBillingPropertyNames();

            // Process Usage records for each subscription
            // The processing is between HH:00:00.000 to HH:59:59.999
            DateTime startTimeUtc = theUtcHourToProcess;
            // The window runs from the start hour up to, but not including, one hour later.
            DateTime endTimeUtc = theUtcHourToProcess.AddHours(1);

            // Filled during the subscription loop and consumed by the backup and storage passes
            // after it.
            var subscriptionsWithBackup = new List<SubscriptionData>();
            var subscriptionsWithStorage = new List<SubscriptionData>();
            bool isDDeduliconENabled = false;

            foreach (SubscriptionData subscription in subscriptions)
            {
                List<UsageRecordData> usageRecords = new List<UsageRecordData>();
                bool vmProcessed = false;
                String vmUsageError = String.Empty;
                VMUsageRecordsGenerator vmGenerator = new VMUsageRecordsGenerator(startTimeUtc, endTimeUtc);

                ProductFeatures productFeatures = this.GetEnabledFeatures(subscription.SubscriptionId);
                if (productFeatures == null)
                {
                    return;
                }

                IEnumerable<string> subscriptionProductFeatureNames = productFeatures.EnabledFeatures.Select(ef => ef.Name);
                if (subscriptionProductFeatureNames == null)
                {
                    return;
                }
                bool isBackupEnabled = subscriptionProductFeatureNames.Contains("Backup");
                if (isBackupEnabled)
                {
                    // A quota above zero or exactly -1 qualifies; 0 or any other negative value is
                    // left out of backup billing.
                    if (subscription.TotalBackupJobsQuota > 0 || subscription.TotalBackupJobsQuota == -1)//always add Subscription with unlimited quota.
                        subscriptionsWithBackup.Add(subscription);
                }
                isDDeduliconENabled = subscriptionProductFeatureNames.Contains("DataDomain");
                if (isDDeduliconENabled)
                {
                    subscriptionsWithStorage.Add(subscription);
                }

                try
                {
                    List<UsageRecordData> vmUsageRecords = vmGenerator.GetUsageRecords(context, subscription, isBackupEnabled, definedMeters, definedProperties);
                    if (vmUsageRecords.Count > 0)
                    {
                        usageRecords.AddRange(vmUsageRecords);
                    }
                    vmProcessed = true;
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError("Exception while generating Virtual Machines usage records for subscription id: {0}\nException:\n{1}", subscription.SubscriptionId, ex.ToString());
                    // The error text is stored with the audit entry below.
                    vmUsageError = ex.ToString();
                }

                try
                {
                    // The audit entry is written even when VM generation failed, with processed
                    // false and the error text. The subscription's processed time still moves to
                    // this hour, so the hour is not retried for it.
                    context.AddUsageAuditLog(subscription.SubscriptionId, theUtcHourToProcess, "VirtualMachine", vmProcessed, vmUsageError);
                    context.AddUsageRecords(usageRecords);
                    subscription.LastProcessedUsageTime = theUtcHourToProcess;
                    // One save per subscription; if it fails the error is logged and the loop
                    // continues with the next subscription.
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError("Exception while saving Billing Usage records to DB for subscription id: {0}\nException:\n{1}", subscription.SubscriptionId, ex.ToString());
                }
            }

            bool backupJobProcessed = false;
            String backupJobUsageError = String.Empty;
            BackupUsageRecordsGenerator backupJobGenerator = new BackupUsageRecordsGenerator(startTimeUtc, endTimeUtc);
            // Backup records for all collected subscriptions come from one generator call and are
            // saved with their audit entries in a single SaveChanges; an exception anywhere in
            // this pass is logged and processing moves on to storage.
            try
            {
                List<UsageRecordData> backupJobUsageRecords = backupJobGenerator.GetUsageRecords(context, subscriptionsWithBackup);
                if (backupJobUsageRecords.Count > 0)
                {
                    context.AddUsageRecords(backupJobUsageRecords);
                }
                backupJobProcessed = true;
                foreach (SubscriptionData subscription in subscriptionsWithBackup)
                {
                    context.AddUsageAuditLog(subscription.SubscriptionId, theUtcHourToProcess, "BackupJob", backupJobProcessed, backupJobUsageError);
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError("Exception while generating BackupJobs usage records for one or more subscriptions:\nException:\n{0}", ex.ToString());
                backupJobUsageError = ex.ToString();
            }

            // The storage pass runs only when the DataDomain feature flag was set during the
            // subscription loop.
            if (isDDeduliconENabled)
            {
                bool storageProcessed = false;
                String storageUsageError = String.Empty;
                StorageUsageRecordsGenerator storageGenerator = new StorageUsageRecordsGenerator(startTimeUtc, endTimeUtc);
                try
                {
                    // Storage records for the collected subscriptions are generated and saved in
                    // one batch, like the backup pass.
                    List<UsageRecordData> storageUsageRecords = storageGenerator.GetUsageRecords(context, subscriptionsWithStorage);
                    if (storageUsageRecords.Count > 0)
                    {
                        context.AddUsageRecords(storageUsageRecords);
                    }
                    storageProcessed = true;
                    foreach (SubscriptionData subscription in subscriptions)
                    {
                        context.AddUsageAuditLog(subscription.SubscriptionId, theUtcHourToProcess, "Storage", storageProcessed, storageUsageError);
                    }
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError("Exception while generating Storage usage records for one or more subscriptions:\nException:\n{0}", ex.ToString());
                    storageUsageError = ex.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the product features that the license manager reports for this task's repository
        /// factory.
        /// </summary>
        public ProductFeatures GetEnabledFeatures(string subscriptionId)
        {
            return VConnectLicenseManager.GetProductFeatures(_repositoryFactory);
        }
    }
}
