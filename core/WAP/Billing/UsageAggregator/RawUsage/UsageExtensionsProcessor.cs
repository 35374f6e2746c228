/*
 * Loads pluggable usage collectors described in a JSON settings file, then repeatedly pulls usage
 * records from each one and stores them with a per-subscription, per-hour processing status. The
 * constructor runs Init, which checks the license, reads quota limits, filters and caps the
 * enabled extensions, creates each collector by reflection and initializes it. Init fills
 * UsageCollectors and the two limit fields that the processing methods read later. On each run,
 * DoProcessing calls Process for one collector over and over. Process builds a batch of
 * subscription ids through ConstructInput, asks the collector for records, checks them against the
 * record-type quota and persists records and statuses in one transaction. Two app-setting counters
 * track quota use and trigger license email notifications when their values change.
 */
using SelbeLix.Billing.UsageExtensions;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using Log = SelbeLix.WAP.Billing.Common.Log;
using ULog = SelbeLix.Billing.Contracts.ILog;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.License;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
    class UsageExtensionsProcessor : BillingJobProcessorBase
    {
        public static readonly string LogSourceName = "UsageExtensionsProcessor";
        public static readonly ULog Logger = new LogImpl(LogSourceName);

        public static string StateName => LogSourceName;

        private readonly CoreSettings _coreSettings;
        UsageExtensionsSettings ExtSettings { get; set; }
        List<UsageExtension> UsageCollectors { get; set; }

        /// <summary>
        /// Both limits stay at 1 unless Init finds a license quota, so a missing quota allows one
        /// extension and one provider/service type per extension.
        /// </summary>
        int maxExtensionLicenseLimit = 1;
        int maxRecordTypesPerExtensionLicenseLimit = 1;

        public UsageExtensionsProcessor(UsageExtensionsProcessorSettings settings,
            CoreSettings coreSettings,
            string instanceIdentifier,
            IStateManager stateManager,
            IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory) :
            base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            UsageCollectors = new List<UsageExtension>();
            _coreSettings = coreSettings;
            // Every failure inside Init is logged and returns early, leaving UsageCollectors
            // empty; DoProcessing then has nothing to iterate.
            Init(settings.SettingsPath);
        }

        private void Init(string settingsPath)
        {
            // Without this license the settings file is never read and no collector is created.
            if (!LicenseHelper.IsUsageExtensibilityLicenseEnabled(_coreSettings))
            {
                Log.WriteError(LogSourceName, "UsageExtensibility License is not enabled. Not going to process Usage Extensions.");
                return;
            }

            // Get license quotas
            var maxExtensionsQuota = LicenseHelper.GetQuota(_coreSettings, "UsageExtensibility", "MaxUsageExtensions");

            if (maxExtensionsQuota != null)
            {
                maxExtensionLicenseLimit = (int)maxExtensionsQuota.Value;
            }

            var maxRecordTypesQuota = LicenseHelper.GetQuota(_coreSettings, "UsageExtensibility", "MaxRecordTypesPerExtension");

            if (maxRecordTypesQuota != null)
            {
                maxRecordTypesPerExtensionLicenseLimit = (int)maxRecordTypesQuota.Value;
            }

            string json;
            try
            {
                using (var reader = new System.IO.StreamReader(settingsPath))
                {
                    json = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                var msg = "Error reading Usage Extensions Setting file from path '{0}'.\nException: {1}";
                Log.WriteError(LogSourceName, msg, settingsPath, ex);
                return;
            }
            try
            {
                ExtSettings = JsonConvert.DeserializeObject<UsageExtensionsSettings>(json);
            }
            catch (Exception ex)
            {
                var msg = "Error parsing Usage Extensions Setting file from path '{0}'.\nException: {1}";
                Log.WriteError(LogSourceName, msg, settingsPath, ex);
                return;
            }
            if (ExtSettings == null || ExtSettings.Extensions.IsNullOrEmpty())
            {
                Log.WriteInfo(LogSourceName, "No Usage Extensions were defined in settings file: '{0}'", settingsPath);
                return;
            }
            // Only extensions flagged IsEnabled are kept; ExtSettings still holds the full list,
            // which the log message below counts.
            var enabledExtensions = ExtSettings.Extensions.Where(e => e.IsEnabled).ToList();

            // The first enabled extension whose Id contains this marker is treated as the VAC
            // extension and is dropped when the separate VAC license is off.
            var enabledVacExtension = enabledExtensions.FirstOrDefault(e => e.Id.Contains("VeeamCloudConnectextension"));
            if (enabledVacExtension != null && !LicenseHelper.IsVACLicenseEnabled(_coreSettings))
            {
                enabledExtensions.Remove(enabledVacExtension);
                Log.WriteError(LogSourceName, "Veeam UsageExtensibility License is not enabled. Not going to process Veeam - Usage Extensions.");
            }

            // The stored count is taken before the quota cap below. For example, 3 enabled
            // extensions with a limit of 1 store "3", while only 1 collector is built.
            UpdateExtensionCount(enabledExtensions);
            if (enabledExtensions.IsNullOrEmpty())
            {
                var msg = "No Usage Extensions have been enabled in settings file: '{0}'. Found {1} extensions in total.";
                Log.WriteInfo(LogSourceName, msg, settingsPath, ExtSettings.Extensions.Count);
                return;
            }

            if (enabledExtensions.Count > maxExtensionLicenseLimit)
            {
                var msg = "Your license permits only a max of {0} enabled extension. Found {1} extensions enabled in total. Extra extensions will be ignored.";
                Log.WriteWarning(LogSourceName, msg, maxExtensionLicenseLimit, enabledExtensions.Count);
            }

            // Take keeps the first extensions in settings-file order. With a limit of 2 and
            // enabled extensions A, B, C, only A and B are created.
            enabledExtensions = new List<UsageExtensionSettings>(enabledExtensions.Take(maxExtensionLicenseLimit));
            foreach (var e in enabledExtensions)
            {
                var collectorGeneric = CreateExtension(e);
                // CreateExtension returns null on failure, and null fails this type test, so both
                // failed creation and a wrong type skip the extension silently here.
                if (!(collectorGeneric is IUsageCollector))
                {
                    continue;
                }
                var collector = (IUsageCollector)collectorGeneric;
                try
                {
                    var isVACExtension = e.Id.Contains("VeeamCloudConnectextension");
                    var arguments = e.Arguments;
                    if (isVACExtension)
                    {
                        using (var db = RepoFactory.Create())
                        {
                            var vacSettings = db.GetVacSettings();
                            // The VAC settings from the database are merged into the configured
                            // arguments; ToDictionary throws on a key present in both, which the
                            // catch below turns into an ignored extension.
                            arguments = arguments.Concat(vacSettings).ToDictionary(k => k.Key, v => v.Value);
                        }
                    }
                    // A collector is added to UsageCollectors only after Initialize succeeds, so
                    // processing only sees initialized collectors.
                    collector.Initialize(arguments, Logger);
                }
                catch (Exception ex)
                {
                    var msg = "Error initializing Usage Extension with Id '{0}'. Will ignore this extension.\nException: {1}";
                    Log.WriteError(LogSourceName, msg, e.Id, ex);
                    continue;
                }
                var ux = new UsageExtension
                {
                    Settings = e,
                    Collector = collector
                };
                UsageCollectors.Add(ux);
            }
        }

        /// <summary>
        /// Writes the enabled-extension count to the UsageExtensions/UsageExtensionsCount app
        /// setting. Only a changed value is saved and sends the MaxUsageExtensions quota
        /// notification, so unchanged restarts send no email.
        /// </summary>
        private void UpdateExtensionCount(List<UsageExtensionSettings> enabledExtensions)
        {
            using (var db = RepoFactory.Create())
            {
                IAppSettingData usageExtensionsCount = db.GetAppSetting("UsageExtensions", "UsageExtensionsCount");
                var newValue = enabledExtensions.Count.ToString();
                if (usageExtensionsCount.Value != newValue)
                {
                    usageExtensionsCount.Value = newValue;
                    usageExtensionsCount.LastUpdatedTime = DateTime.UtcNow;
                    db.SaveChanges();
                    var emailHelper = new LicenseEmailNotificationHelper(db);
                    ProductFeatures features = LicenseHelper.GetFeatures(_coreSettings);
                    emailHelper.SendEmailNotificationForConsumedQuota("MaxUsageExtensions", features);
                }
            }
        }

        private static object CreateExtension(UsageExtensionSettings ext)
        {
            try
            {
                // Loads the type by assembly name and full type name through the ObjectHandle
                // overload; the type needs a public parameterless constructor, and Unwrap returns
                // the instance.
                var handle = Activator.CreateInstance(ext.ProviderAssemblyName, ext.ProviderFullName);
                var msg = "Created Usage Extension with Id '{0}'.\nType: {1}\nAssembly: {2}";
                Log.WriteInfo(LogSourceName, msg, ext.Id, ext.ProviderFullName, ext.ProviderAssemblyName);
                return handle.Unwrap();
            }
            catch (Exception ex)
            {
                var msg = "Error creating Usage Extension with Id '{0}'.\nType: {1}\nAssembly: {2}\nException: {3}";
                Log.WriteError(LogSourceName, msg, ext.Id, ext.ProviderFullName, ext.ProviderAssemblyName, ex);
                return null;
            }
        }

        #region Processing

        /// <summary>
        /// Returns false on every path. The license is checked again on each run, so collectors
        /// created earlier stop being used once the license is disabled.
        /// </summary>
        internal override async Task<bool> DoProcessing()
        {
            if (!LicenseHelper.IsUsageExtensibilityLicenseEnabled(_coreSettings))
            {
                return await Task.FromResult(false);
            }
            foreach (var collector in UsageCollectors)
            {
                bool hasRecords = false;
                // Each Process call handles one batch. Subscriptions it marks as processed are
                // skipped by the next query, so the loop moves on until a batch finds no ids or no
                // output.
                do
                {
                    var task = Process(collector);
                    // Blocks for at most 10 minutes per batch. A task that has not finished, has
                    // faulted or was cancelled by then counts as an error and moves on to the next
                    // collector.
                    Task.WhenAny(task, Task.Delay(TimeSpan.FromMinutes(10))).Wait();
                    if (!task.IsCompleted || task.IsFaulted || task.IsCanceled)
                    {
                        var msg = "Error Processing Usage Extension with Id '{0}'. Task status: {1}\nException: {2}";
                        Log.WriteError(LogSourceName, msg, collector.Settings.Id, task.Status, task.Exception);
                        break;
                    }
                    hasRecords = task.Result;
                }
                while (hasRecords);
            }
            return await Task.FromResult(false);
        }
        /// <summary>
        /// Disposal exceptions are swallowed so one failing collector does not stop the others from
        /// being disposed or skip the base close.
        /// </summary>
        public override Task<bool> CloseAsync(TimeSpan timeout)
        {
            if (!UsageCollectors.IsNullOrEmpty())
            {
                foreach (var ux in UsageCollectors)
                {
                    try
                    {
                        ux.Collector.Dispose();
                    }
                    catch (Exception)
                    {
                        // ignore.
                    }
                }
            }
            return base.CloseAsync(timeout);
        }
        /// <summary>
        /// Returns true to ask DoProcessing for another batch, and false when there are no ids to
        /// collect, no output, or a quota breach.
        /// </summary>
        private async Task<bool> Process(UsageExtension ux)
        {
            // This hour value keys the status rows, so skip and retry state starts fresh whenever
            // GetDateTimeAtThisHour yields a new value.
            var hour = DateTime.UtcNow.GetDateTimeAtThisHour();
            var msg = "Starting to process UsageExtension '{0}' (Id: {1}) for hour '{2}'";
            Log.WriteDebug(LogSourceName, msg, ux.Settings.Name, ux.Settings.Id, hour);
            var input = ConstructInput(ux, hour);
            if (input == null)
            {
                msg = "No more stuff to be collected for UsageExtension '{0}' (Id: {1}) for hour '{2}'";
                Log.WriteDebug(LogSourceName, msg, ux.Settings.Name, ux.Settings.Id, hour);
                return false;
            }
            var result = await ux.Collector.GetRecordsAsync(input);
            if (!LogAndCheckHasRecords(result, ux))
            {
                return false;
            }
            // Persist rethrows on failure, which faults the task and ends the loop for this
            // collector in DoProcessing.
            Persist(result, hour, ux);
            // True when some ids were processed, or when none errored. Only a result with errored
            // ids and no processed ids stops the loop; later runs retry those ids under the rules
            // in GetIdsToProcess.
            if (!result.ProcessedIds.IsNullOrEmpty() || result.ErroredIds.IsNullOrEmpty())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null only when no subscriptions are left to process, which Process treats as
        /// done.
        /// </summary>
        private UsageCollectionInput ConstructInput(UsageExtension ux, DateTime hour)
        {
            var batchSize = ux.Collector.Details.RequestBatchSize;
            // A non-positive RequestBatchSize means the collector picks its own targets, so it
            // gets an empty id list instead of a database query, and the result is never null.
            if (batchSize <= 0)
            {
                return new UsageCollectionInput
                {
                    ToProcessIds = new List<string>(),
                    ResponseBatchSize = 100,
                    AdditionalDetailsJson = ""
                };
            }
            using (var db = RepoFactory.Create())
            {
                var isVACExtension = ux.Settings.Id.Contains("VeeamCloudConnectextension");
                var idsToProcess = GetIdsToProcess(ux, hour, batchSize, db);
                if (idsToProcess.IsNullOrEmpty())
                {
                    // Nothing to collect.
                    return null;
                }
                Dictionary<string, string> vacSubscriptionIds = new Dictionary<string, string>();

                if (isVACExtension)
                {
                    vacSubscriptionIds = GetIdsToProcessForVac(idsToProcess, db);
                    // When no subscription in the batch has a VacService property, every id is
                    // mapped to an empty string so the collector still receives the full batch.
                    if (vacSubscriptionIds.IsNullOrEmpty())
                    {
                        vacSubscriptionIds = idsToProcess.ToDictionary(k => k, v => string.Empty);
                    }
                }

                return new UsageCollectionInput
                {
                    ToProcessIds = idsToProcess,
                    ResponseBatchSize = 100,
                    AdditionalDetailsJson = "",
                    VacSubscriptionIds = vacSubscriptionIds
                };
            }
        }

        /// <summary>
        /// Only collectors whose CollectionFor is "subscription" (in any letter case) are
        /// supported; any other value throws, which faults the Process task.
        /// </summary>
        private static List<string> GetIdsToProcess(UsageExtension ux, DateTime hour, int batchSize, ISelbeLixBillingRepository db)
        {
            var usageFor = ux.Collector.Details.CollectionFor.ToLowerInvariant();
            if (usageFor == "subscription")
            {
                // A subscription is skipped for this hour when it is already processed, when it
                // errored within the last 2 minutes, or when it errored with RetryCount of 3 or
                // more. For example, an error recorded at 10:05 is skipped at 10:06 and retried at
                // 10:08.
                var timeToSkip = DateTime.UtcNow.AddMinutes(-2);
                var idsToSkipNow = db.GetUsageExtensionProcessingStatus(u
                    => u.ExtensionId == ux.Settings.Id
                    && u.Time == hour
                    && ((u.IsProcessed)
                        || (!u.IsProcessed && u.IsError && u.UpdatedTime >= timeToSkip)
                        || (!u.IsProcessed && u.IsError && u.RetryCount >= 3))
                    ).Select(u => u.SubscriptionId).ToList();
                // Deleted subscriptions are excluded, and at most batchSize ids are taken from
                // those not skipped.
                var idsToProcess = db.GetSubscriptions(s => !s.IsDeleted && !idsToSkipNow.Contains(s.SubscriptionId))
                    .Select(s => s.SubscriptionId).Take(batchSize).ToList();

                return idsToProcess;
            }
            throw new Exception($"UsageExtensionProcessor: Unsupported 'For' {usageFor} of extension '{ux.Settings.Id}'");
        }

        /// <summary>
        /// Builds the subscription-to-VacService value map for the batch, limited to subscriptions
        /// that have that property.
        /// </summary>
        private static Dictionary<string, string> GetIdsToProcessForVac(List<string> idsToProcess, ISelbeLixBillingRepository db)
            => db.GetSubscriptionProperties(s => idsToProcess.Contains(s.SubscriptionId) && s.Key == "VacService")
                .ToDictionary(d => d.SubscriptionId, d => d.Value);

        private bool LogAndCheckHasRecords(UsageCollectionResult result, UsageExtension ux)
        {
            // Null lists count as zero so the log line and the final check still work when the
            // collector leaves a list unset.
            var idsCount = result.ProcessedIds?.Count ?? 0;
            var errorIds = result.ErroredIds?.Count ?? 0;
            var recordsCount = result.Records?.Count ?? 0;

            var msg = "UsageCollector extension '{0}' (Id: {1}) processing {2}.\nGenerated {3} records for {4} {5}s.\nError Ids count: {6}\nError messages:\n{7}\nLog messages:\n{8}\n";
            string errorMessages = string.Empty, logMessages = string.Empty;
            if (result.ErrorMessages != null)
            {
                errorMessages = string.Join("--------\n", result.ErrorMessages);
            }
            if (result.LogMessages != null)
            {
                logMessages = string.Join("--------\n", result.LogMessages);
            }
            // A failed result is logged as a warning and a successful one at debug level, but both
            // go on to the record and quota checks.
            var status = result.IsSuccess ? "succeeded" : "failed";
            var stringLog = string.Format(msg, ux.Settings.Name, ux.Settings.Id, status, recordsCount, idsCount, ux.Collector.Details.CollectionFor, errorIds, errorMessages, logMessages);
            if (!result.IsSuccess)
            {
                Log.WriteWarning(LogSourceName, stringLog);
            }
            else
            {
                Log.WriteDebug(LogSourceName, stringLog);
            }

            if (!result.Records.IsNullOrEmpty())
            {
                // Counts distinct providers and service types separately. For example, records
                // with providers P1 and P2 and service types S1, S2 and S3 give 2 and 3.
                var distinctProvidersCount = result.Records.Select(r => r.ProviderName).Distinct().Count();
                var distinctServiceTypeCount = result.Records.Select(r => r.ServiceType).Distinct().Count();
                var maxRecordTypeForLicense = maxRecordTypesPerExtensionLicenseLimit;
                // The larger of the two counts is stored, which is "3" in the example above, and
                // it is stored even when the quota check below then fails.
                UpdateRecordsCount(Math.Max(distinctProvidersCount, distinctServiceTypeCount).ToString());
                if (distinctProvidersCount > maxRecordTypeForLicense || distinctServiceTypeCount > maxRecordTypeForLicense)
                {
                    msg = "Your license limits the number of Providers and ServiceTypes to {0} for a single extension. Found {1} Providers and {2} ServiceTypes in the result.";
                    Log.WriteError(LogSourceName, msg, maxRecordTypeForLicense, distinctProvidersCount, distinctServiceTypeCount);
                    // On a quota breach the whole batch is discarded without persisting, and no
                    // status rows are written, so the same subscriptions are picked up again next
                    // batch.
                    return false;
                }
            }            
            // Any processed id, errored id or record counts as output; a result with none of these
            // stops the loop.
            return (idsCount != 0 || errorIds != 0 || recordsCount != 0);
        }

        /// <summary>
        /// Stores the record-type count in the UsageExtensions/RecordTypesPerExtensionCount app
        /// setting and sends the MaxRecordTypesPerExtension quota notification only when the value
        /// changes.
        /// </summary>
        private void UpdateRecordsCount(string newValue)
        {
            using (var db = RepoFactory.Create())
            {
                var recordTypesPerExtensionCount = db.GetAppSetting("UsageExtensions", "RecordTypesPerExtensionCount");

                if (recordTypesPerExtensionCount.Value != newValue)
                {
                    recordTypesPerExtensionCount.Value = newValue;
                    recordTypesPerExtensionCount.LastUpdatedTime = DateTime.UtcNow;
                    db.SaveChanges();
                    var emailHelper = new LicenseEmailNotificationHelper(db);
                    ProductFeatures features = LicenseHelper.GetFeatures(_coreSettings);
                    emailHelper.SendEmailNotificationForConsumedQuota("MaxRecordTypesPerExtension", features);
                }
            }
        }

        /// <summary>
        /// Records and status rows are written in one transaction, so a failure rolls back both and
        /// the ids remain unprocessed for the next try.
        /// </summary>
        private void Persist(UsageCollectionResult result, DateTime hour, UsageExtension ux)
        {
            using (var db = RepoFactory.Create())
            using (var transaction = db.BeginTransaction())
            {
                try
                {
                    var recordsCount = 0;
                    if (!result.Records.IsNullOrEmpty())
                    {
                        recordsCount = result.Records.Count;
                        var extensionSource = UsageSourceEnum.UsageExtension.ToString();
                        // Each record is tagged with the UsageExtension source before it is mapped
                        // to its stored form.
                        result.Records.ForEach(r => r.UsageSourceString = extensionSource);
                        var usageRecords = result.Records.Select(r => new UsageRecordData(r)).ToList();
                        db.Add(usageRecords);
                        db.SaveChanges();
                    }
                    var processedCount = 0;
                    if (!result.ProcessedIds.IsNullOrEmpty())
                    {
                        processedCount = result.ProcessedIds.Count;
                        // Processed ids get IsProcessed true and errored ids get IsError true.
                        // Updates run in this order, so an id listed in both ends up marked as
                        // errored.
                        CreateOrUpdateUxStates(result.ProcessedIds, hour, true, ux, db);
                    }
                    var errorCount = 0;
                    if (!result.ErroredIds.IsNullOrEmpty())
                    {
                        errorCount = result.ErroredIds.Count;
                        CreateOrUpdateUxStates(result.ErroredIds, hour, false, ux, db);
                    }
                    transaction.Commit();
                    var msg = "Usage Extension: '{0}' (Id: {1}).\nSaved {2} Raw Usage Records for {3} {4} Ids.\nErrored Ids Count: {5}";
                    Log.WriteInfo(LogSourceName, msg, ux.Settings.Name, ux.Settings.Id, recordsCount, processedCount, ux.Collector.Details.CollectionFor, errorCount);
                }
                catch (Exception ex)
                {
                    var msg = "Usage Extension: '{0}' (Id: {1}).\nException while persisting.\nException:\n{2}";
                    Log.WriteError(LogSourceName, msg, ux.Settings.Name, ux.Settings.Id, ex);
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Existing status rows for this extension, hour and id set are updated; ids without a row
        /// get new rows. Except also removes duplicate ids before inserting.
        /// </summary>
        private static void CreateOrUpdateUxStates(List<string> allIds,
            DateTime hour, bool isSuccess, UsageExtension ux, ISelbeLixBillingRepository db)
        {
            var updatedStatues = db.GetUsageExtensionProcessingStatus(u => u.ExtensionId == ux.Settings.Id
                && u.Time == hour && allIds.Contains(u.SubscriptionId)).ToList();
            updatedStatues.ForEach(s => UpdateUxState(s, isSuccess, !isSuccess, ux));
            var existingIds = updatedStatues.Select(s => s.SubscriptionId);
            var toAdd = allIds.Except(existingIds).Select(id => MapUxState(id, hour, isSuccess, !isSuccess, ux)).ToList();
            db.Add(toAdd);
            db.SaveChanges();
        }

        private static void UpdateUxState(IUsageExtensionProcessingStatus s, bool isProcessed, bool isError, UsageExtension ux)
        {
            s.UpdatedTime = DateTime.UtcNow;
            s.IsProcessed = isProcessed;
            s.IsError = isError;
            // RetryCount grows on every update, including successful ones. A row created at 0 by a
            // first error reaches 3 after three more errors, after which GetIdsToProcess skips it
            // for that hour.
            s.RetryCount++;
        }
        /// <summary>
        /// New rows start with RetryCount 0 and UserId null. SubscriptionId is set only for
        /// subscription collectors, and any other CollectionFor throws inside the Persist
        /// transaction.
        /// </summary>
        private static UsageExtensionProcessingData MapUxState(string processedId, DateTime hour, bool isProcessed, bool isError, UsageExtension ux)
        {
            var now = DateTime.UtcNow;
            var state = new UsageExtensionProcessingData
            {
                ExtensionId = ux.Settings.Id,
                SubscriptionId = null,
                UserId = null,
                Time = hour,
                IsProcessed = isProcessed,
                IsError = isError,
                RetryCount = 0,
                CreatedTime = now
            };
            var usageFor = ux.Collector.Details.CollectionFor.ToLowerInvariant();
            if (usageFor == "subscription")
            {
                state.SubscriptionId = processedId;
            }
            else
            {
                throw new Exception($"UsageExtensionProcessor: Unsupported 'For' {usageFor} of extension '{ux.Settings.Id}'");
            }
            return state;
        }
        #endregion
    }
}
