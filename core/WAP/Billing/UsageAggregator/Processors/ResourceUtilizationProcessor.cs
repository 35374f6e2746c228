/*
 * Turns per-subscription resource utilization into hourly raw usage records for billing. Each
 * DoProcessing run first checks the state time kept under StateName. If more than catchupHours
 * have passed, it starts a refresh that pulls VConnect usage summaries into the resource
 * utilization table, then stores the current time as the new state. Every run then walks the
 * finished UTC hours from the last processed hour, but never further back than four hours. For
 * each such hour it writes one raw usage record per eligible subscription. Each subscription's
 * LastProcessedResourceUtilizationTime marks which hours it already has, so a subscription is not
 * written twice for the same hour. An SPF path can also record a virtual machine count per
 * subscription under its own provider name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.Contracts;
using SelbeLix.Billing.SpfClient;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.VConnect.Provider.VConnectProvider;


namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    class ResourceUtilizationProcessor : BillingJobProcessorBase
    {
        readonly ResourceUtilizationProcessorSettings settings;
        readonly CoreSettings _coreSettings;
        public static readonly string LogSourceName = "ResourceUtilizationProcessor";
        public static string StateName
        {
            get { return "ResourceUtilizationProcessor"; }
        }

        /// <summary>
        /// Minimum gap between utilization refreshes. Example: state time 09:10 and now 10:05 gives
        /// 10:10 &lt; 10:05, which is false, so the refresh is skipped. At 10:11 it runs.
        /// </summary>
        private double catchupHours = 1;

        public ResourceUtilizationProcessor(ResourceUtilizationProcessorSettings settings, CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {

            _coreSettings = coreSettings;
            this.settings = settings;
            this.stateManager = stateManager;
        }

        internal async override Task<Boolean> DoProcessing()
        {
            var state = this.stateManager.GetState(StateName);


            var lastProcessingTimeUtc = state.LastProcessedTime;
            var currentUtcTime = DateTime.UtcNow;

            if (lastProcessingTimeUtc.AddHours(catchupHours) < currentUtcTime)
            {
               
                //update vconnect resoutce utilzaion in sql
                try
                {
                    // This is an async void call, so it returns at its first await and is not
                    // awaited; it logs its own exceptions. The state time below is therefore
                    // updated before the refresh has finished.
                    UpdateVConnectResourceUtilization();

                }
                catch (Exception ex)
                {
                    var message = string.Format("Error Updating VConnect resource Utilization Data.\nException:\n{0}", ex);
                    Log.WriteError(LogSourceName, message);
                    if (ex.IsFatal())
                        throw;
                }

                // Also reached after a logged non-fatal exception, so a failed refresh still waits
                // a full catchupHours before the next try.
                this.stateManager.UpdateState(StateName, currentUtcTime);

            }
           
            // Runs on every call, whether or not a refresh was started.
            GenerateRawUsageRecords();
           
            // Always returns false.
            return await Task.FromResult(false);
        }

        private async void UpdateVConnectResourceUtilization()
        {
            try
            {
            using (var db = RepoFactory.Create())
            {
                var resourceUtilizationRepository = new ResourceUtilizationRepository(db);
                // The endpoint, user name and password all come from the "VConnectAPI" app
                // settings group. If any of them is missing or empty, the whole refresh is skipped
                // without a log entry.
                var listSettings = db.GetAppSettings("VConnectAPI").ToList();
                var apiendpoint= listSettings.FirstOrDefault(i => i.Key == "VConnectApiEndpoint")?.Value;
                var userid = listSettings.FirstOrDefault(i => i.Key == "VConnectApiUsername")?.Value;
                var password = listSettings.FirstOrDefault(i => i.Key == "VConnectApiPassword")?.Value;


                if (! apiendpoint.IsNullOrEmpty() && !userid.IsNullOrEmpty() && !password.IsNullOrEmpty())
                {
                    var vconnectAdminClient = new SelbeLixVConnectProvider(apiendpoint, userid, password);
                    DateTime currentMonth = DateTime.UtcNow.GetDateTimeAtThisMonth();
                    var subscriptions = db.GetAllSubscriptionsForMonth(currentMonth, includePricingProfile: false).ToList();
                    foreach (var sub in subscriptions)
                    {
                        var subId = sub.SubscriptionId;

                        // A failed call keeps this freshly constructed summary. The count check
                        // below then decides whether anything is stored for the subscription. The
                        // call's error is only logged in WAP debug builds.
                        UsageSummaryOut vmUsageSummary = new UsageSummaryOut();
                        try
                        {
                            vmUsageSummary = (await vconnectAdminClient.VConnectAdminClient.GetUsageSummaryAsync(subId));

                        }
                        catch (Exception e)
                        {
                            if (BillingBuildConfigurationHelper.IsWapDebug())
                            {
                                Log.WriteError(LogSourceName, "This subscription - " + subId + " doesn't have VConnect usage information.\n Exception:\n" + e.Message);
                            }
                        }
                        if(vmUsageSummary.Usages.Count != 0)
                        {
                            var vconnectUsageIn = GetVConnectUsageIn(vmUsageSummary);

                            // Rows are keyed by subscription and provider name
                            // ("selbelix-vconnect") within the current month. Changes are saved
                            // per subscription, so earlier subscriptions persist if a later one
                            // fails.
                            resourceUtilizationRepository.AddOrUpdateResourceUtilization(subId, sub.AdminId, vconnectUsageIn, "selbelix-vconnect", currentMonth);
                            db.SaveChanges();
                        }
                       
                    }

                }


                

            }
              
            }
            catch (Exception ex)
            {
                var message = string.Format("Error Updating VConnect resource Utilization Data.\nException:\n{0}", ex);
                Log.WriteError(LogSourceName, message);
            }
        }
        /// <summary>
        /// Maps each usage entry into a new ResourceUsageIn with DataMapper, keeping the source
        /// order.
        /// </summary>
        private List<ResourceUsageIn> GetVConnectUsageIn(UsageSummaryOut vmUsageSummary)
        {
            var result = new List<ResourceUsageIn>();
            foreach (var i in vmUsageSummary.Usages)
            {
                var j = new ResourceUsageIn();
                DataMapper.Map(i, j);
                result.Add(j);
            }
            return result;
        }

        /// <summary>
        /// Asks SPF for each current-month subscription's VM count and stores it under the provider
        /// name "systemcenter". Each subscription is saved on its own, and a failure for one is
        /// logged only in WAP debug builds before the loop moves on.
        /// </summary>
        private void UpdateSpfResourceUtilization()
        {
            using (var db = RepoFactory.Create())
            {
                var resourceUtilizationRepository = new ResourceUtilizationRepository(db);
                var spfVmHelper = new SpfVmHelper(new SpfServerSettings((new SettingsReader(db.GetAppSettings().ToList()))));

                var currentMonth = DateTime.UtcNow.GetDateTimeAtThisMonth();

                var subscriptions = db.GetAllSubscriptionsForMonth(currentMonth, includePricingProfile: false).ToList();
                foreach (var sub in subscriptions)
                {
                    var subId = sub.SubscriptionId;

                    try
                    {
                        var spfVmCount = spfVmHelper.GetSpfVmCount(subId);
                        var spfUsageIn = GetSpfUsageIn(spfVmCount);
                        resourceUtilizationRepository.AddOrUpdateResourceUtilization(subId, sub.AdminId, spfUsageIn, "systemcenter", currentMonth);
                        db.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        if (BillingBuildConfigurationHelper.IsWapDebug())
                        {
                            Log.WriteError(LogSourceName, "This subscription - " + subId + " doesn't have SPF usage information.\n Exception:\n" + ex.Message);
                        }
                    }


                }

            }
        }

        /// <summary>
        /// The VM count becomes a single resource, with both CurrentValue and Limit set to that
        /// count.
        /// </summary>
        private List<ResourceUsageIn> GetSpfUsageIn(int vmCount)
        {
            var result = new List<ResourceUsageIn>()
            {
                new ResourceUsageIn(){DisplayName = "Virtual Machines", UnitDisplayName = "Virtual Machines",CurrentValue = vmCount, Limit = vmCount },
              
            };
            return result;
        }

        /// <summary>
        /// Processes each completed hour in order. Example: if the trimmed present time is 10:00,
        /// the earliest hour is 06:00 and the scan limit is 09:00. With no last time it processes
        /// 06:00, 07:00 and 08:00. With a last time of 07:00 it processes only 08:00. A last time
        /// before 05:00 is clamped to 06:00, so older hours are never backfilled.
        /// </summary>
        private void GenerateRawUsageRecords()
        {
            using (var db = RepoFactory.Create())
            {
                var presentUtcTimeHourOnly = DateTime.UtcNow.Trim(TimeSpan.TicksPerHour);

                var lastResourceUtilizationTime = db.GetLastProcessedResourceUtilizationTime();


                var earliestSubscriptionTime = presentUtcTimeHourOnly.AddHours(-4);

                DateTime utcHourToProcess = lastResourceUtilizationTime.HasValue ? lastResourceUtilizationTime.Value.AddHours(1) : earliestSubscriptionTime;

                if (utcHourToProcess < earliestSubscriptionTime)
                {
                    utcHourToProcess = earliestSubscriptionTime;
                }

                var scanTillUtcTime = presentUtcTimeHourOnly.AddHours(-1); //we don't process current hour as it is not over yet


                // The strict comparison leaves the hour starting at scanTillUtcTime for a later
                // run. A failed hour is logged and the loop still moves on to the next hour.
                while (scanTillUtcTime > utcHourToProcess)
                {
                    try
                    {
                        GenerateUsageRecordsForTime(db, utcHourToProcess);
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Error writing usage data: {0}", ex);
                        Log.WriteError(LogSourceName, message);
                    }
                    utcHourToProcess = utcHourToProcess.AddHours(1);
                }
            }
        }

        private void GenerateUsageRecordsForTime(ISelbeLixBillingRepository db, DateTime theUtcHourToProcess)
        {
            // Only live subscriptions that have not yet recorded this hour are selected, so
            // running the same hour twice writes no duplicates.
            var subs = db.GetSubscriptions(s => !s.IsDeleted && (s.LastProcessedResourceUtilizationTime == null || s.LastProcessedResourceUtilizationTime < theUtcHourToProcess)).ToList();

           

            foreach (ISubscriptionData sub in subs)
            {
                var utcTimeStart = theUtcHourToProcess;
                var utcTimeEnd = theUtcHourToProcess.AddHours(1);

                try

                {
                    UsageRecordData rawUsageData = GetRawUsageRecordData(db,sub.SubscriptionId, sub.AdminId, utcTimeStart, utcTimeEnd);

                    // A subscription with no utilization rows gets no record, but its time below
                    // is still advanced, so that hour is counted as done.
                    if (!rawUsageData.Resources.IsNullOrEmpty())
                    {
                       db.Add(rawUsageData);
                    }

                    // Set only after the record is built, so if building throws, the time stays
                    // unchanged for this subscription. Each subscription is saved separately.
                    sub.LastProcessedResourceUtilizationTime = theUtcHourToProcess;
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    string message = string.Format("Exception while generating usage records for resources in ResourceUtilization Table for subscription id: {0}\nException:\n{1}", sub.SubscriptionId, ex.ToString());
                    Log.WriteError(LogSourceName, message);
                }
            }
        }

        /// <summary>
        /// Rows are selected by StartTime between the month bounds the two helpers give for
        /// timeStart, inclusive. timeEnd does not affect the selection, so every hour in the same
        /// month draws on the same set of rows.
        /// </summary>
        private UsageRecordData GetRawUsageRecordData(ISelbeLixBillingRepository db, string subscriptionId, string adminId, DateTime timeStart, DateTime timeEnd)
        {
            var resourceUtilizationRepository = new ResourceUtilizationRepository(db);

            var start = timeStart.GetDateTimeAtThisMonth();
            var end = timeStart.GetDateTimeForLastDayInThisMonth();
            var recordsToProcess = resourceUtilizationRepository.GetResourceUtilization(r=>r.SubscriptionId == subscriptionId && r.StartTime >= start && r.StartTime <= end).ToList();

           

            var properties = GetProperties(subscriptionId, adminId);
            var resources = GetResources(recordsToProcess);
            


            // ServiceType and UsageSourceString both carry the ResourceUtilization name. The
            // record starts unprocessed and spans exactly the given hour.
            var usageRecord = new UsageRecordData
            {
                SubscriptionId = subscriptionId,
                ExternalRecordId = "-1",
                ProviderName = "selbelix-billing",
                ServiceType = UsageSourceEnum.ResourceUtilization.ToString(),
                Properties = properties,
                Resources = resources,
                StartTime = timeStart,
                EndTime = timeEnd,
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = UsageSourceEnum.ResourceUtilization.ToString()
            };
            return usageRecord;

        }

        /// <summary>
        /// Builds three keys per resource name, "&lt;name&gt;-Min", "&lt;name&gt;-Max" and
        /// "&lt;name&gt;-Average". On each pass only the matching value is non-zero, and values for
        /// the same key are summed across records. Example: two "CPU" rows with CurrentValue 4 and
        /// 6 and MinValue 1 and 2 give "CPU-Average" = "10" and "CPU-Min" = "3".
        /// </summary>
        private Dictionary<string, string> GetResources(List<IResourceUtilizationData> recordsToProcess)
        {
            var resources = new Dictionary<string, string>();
            var values = new List<string>(){"Min","Max","Average"};
            foreach (var record in recordsToProcess)
            {
                foreach (var type in values)
                {
                    long averageUse = 0, maxUse = 0, minUse = 0;

                    switch (type)
                    {
                        case "Min":
                            minUse = record.MinValue;
                            break;
                        case "Max":
                            maxUse = record.MaxValue;
                            break;
                        default:
                            averageUse = record.CurrentValue;
                            break;
                    }

                    if (!resources.ContainsKey(record.ResourceName + "-" + type))
                    {
                        resources.Add(record.ResourceName + "-"+type, $"{averageUse+maxUse+minUse}");
                    }
                    else
                    {
                        // The stored text is parsed back to a number before the new value is added
                        // to it.
                        var oldAverage = resources[record.ResourceName + "-" + type].TryParseLong();
                        resources[record.ResourceName + "-" + type] = $"{averageUse+oldAverage+maxUse+minUse}";
                    }
                        
                }
            }
            return resources;
        }

        /// <summary>
        /// Tags each usage record with its subscription and admin ids.
        /// </summary>
        private Dictionary<string, string> GetProperties(string subscriptionId, string adminId)
        {
            return new Dictionary<string, string>
                       {
                           {"SubscriptionId", subscriptionId},
                           {"AdminId", adminId}
                       };
        }
    }
}
