/*
 * Turns pending billing events into follow-up work. DoProcessing opens one repository context and
 * fetches a batch of New events that are older than a configured buffer. ProcessBillingUsageEvents
 * then walks the batch. An event is marked Skip when another event for the same subscription,
 * provider, resource type and resource was created at or after it. Otherwise a low-credit
 * decommission event becomes a queued deployment that powers off the VM, plus a trigger row
 * linking the event and the deployment. After a run, the processor state records the current UTC
 * time as last seen under StateName.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing.Operations;
using SelbeLix.Infra.Operations.Common.Contracts;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Newtonsoft.Json;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Fetches billing events as per the most recently processed event id
    /// Fetched events are processed to find any additional event to be triggered
    /// </summary>
    internal sealed class BillingEventsProcessor : BillingJobProcessorBase
    {
        private const string LogSourceName = "BillingEventsProcessor";

        private readonly BillingEventsProcessorSettings _settings;

        /// <summary>
        /// This field is static, so every instance shares it, and each constructor call overwrites
        /// it with the runtime type name. That name is written as ProcessedBy or CreatedBy on
        /// events and triggers, and it is the key for this processor's state.
        /// </summary>
        private static string StateName;

        public BillingEventsProcessor(BillingEventsProcessorSettings settings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            StateName = GetType().Name;
        }

        /// <summary>
        /// Process billing events table to find any additional billing activity based on events
        /// </summary>
        internal override async Task<bool> DoProcessing()
        {
            // One context serves the fetch, every per-event change and every SaveChanges call, so
            // the entities read here are the same objects that are changed and saved later.
            using (var db = RepoFactory.Create())
            {
                var eventsRepo = new BillingEventsRepository(db);

                var eventsToProcess = FetchUnprocessedEvents(eventsRepo);

                // An empty batch still refreshes the last seen time, which shows that the
                // processor ran. This includes the empty list returned when fetching fails.
                if (eventsToProcess.Count == 0)
                {
                    UpdateLastSeenTime(eventsToProcess);
                    return false;
                }

                try
                {
                    await ProcessBillingUsageEvents(eventsToProcess, eventsRepo, db);
                    // This line is reached only when processing finishes without an outer
                    // exception. A non-fatal exception is logged and swallowed below, so this run
                    // does not update the last seen time.
                    UpdateLastSeenTime(eventsToProcess);
                }
                catch (Exception e)
                {
                    var fatalException = SelbeLix.WAP.Billing.Common.ExceptionExtensions.IsFatal(e);
                    var abortMessage = string.Empty;
                    if (fatalException)
                        abortMessage = "Fatal Exception. Aborting.";

                    var message = string.Format("Error processing events. {0}\nException:\n{1}", abortMessage, e);

                    Log.WriteError(LogSourceName, message);

                    // Fatal exceptions are rethrown after logging. Any other exception ends the
                    // run with false, the same value that every other path in this method returns.
                    if (fatalException) throw;
                }
            }

            return false;
        }

        private async Task<bool> ProcessBillingUsageEvents(ICollection<IBillingEventData> eventsToProcess,
            BillingEventsRepository eventsRepo,
            ISelbeLixBillingRepository db)
        {
            foreach (var e in eventsToProcess)
            {
                // Counts other events for the same subscription, provider, resource type and
                // resource that were created at or after this one, including events outside the
                // current batch. Example: event A at 10:00 and event B at 10:05 for one VM. A sees
                // B and is skipped with a count of 1, while B sees nothing newer and is acted on.
                // Two events with identical CreatedTime count each other, so both are skipped.
                var planOverlappedEventCount =
                    eventsRepo.GetEvents(
                        x => x.EventId != e.EventId &&
                             x.CreatedTime >= e.CreatedTime &&
                             x.SubscriptionId == e.SubscriptionId &&
                             x.ProviderName == e.ProviderName &&
                             x.ResourceType == e.ResourceType &&
                             x.ResourceId == e.ResourceId &&
                             e.Status == BillingEventStatus.New)
                        .Count();

                if (planOverlappedEventCount > 0)
                {
                    //There is another event to overlap the same resource
                    //Do not trigger for this event
                    MarkEventAsProcessed(e, planOverlappedEventCount);
                    continue;
                }

                // ProcessResourceLowCreditEvent throws on a missing custom property before it
                // changes the event. That failure is logged here by message only, the loop moves
                // on, and the event stays New, so a later run fetches it again.
                try
                {
                    // Only low-credit decommission events cause any work. Events of other types
                    // are left unchanged here before SaveChanges runs.
                    if (e.EventType == BillingEventType.ResourceLowCreditDecommission)
                        ProcessResourceLowCreditEvent(e, eventsRepo, db);

                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    Log.WriteError(LogSourceName, ex.Message);
                }
            }

            return await Task.FromResult(false);
        }

        private void ProcessResourceLowCreditEvent(IBillingEventData eventData, BillingEventsRepository eventsRepo, ISelbeLixBillingRepository db)
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string[] alternateDirs = { "Templates", @"bin\Templates" };
            string templateFile = "VConnectResourceDecommissionTemplate.json";

            // The template is looked up in the base directory and the listed alternate folders.
            // When it cannot be found, null is passed as the template file to the operation
            // template below.
            if (Utils.GetOperationTemplateFromFile(templateFile, baseDir, alternateDirs) == null)
                templateFile = null;

            var vconnectSettings = db.GetAppSettings("VConnectAPI").ToList();
            var vConnectApiEndpoint = vconnectSettings.FirstOrDefault(i => i.Key == "VConnectApiEndpoint")?.Value;
            var vConnectApiUserName = vconnectSettings.FirstOrDefault(i => i.Key == "VConnectApiUsername")?.Value;
            var vConnectApiPassword = vconnectSettings.FirstOrDefault(i => i.Key == "VConnectApiPassword")?.Value;
            
            // If the endpoint or either credential is missing, an error is logged and the method
            // returns before the event is touched, so the event stays New and is tried again on
            // later runs.
            if (vConnectApiEndpoint.IsNullOrEmpty() || vConnectApiUserName.IsNullOrEmpty() || vConnectApiPassword.IsNullOrEmpty())
            {
                agentManager.SafeLogError(LogSourceName, "VConnect API settings are not found.");
                return;
            }

            var properties = eventData.CustomProperties;

            if (!properties.TryGetValue("SubscriptionId", out string subscriptionId))
                throw new Exception("SubscriptionId is not found in the properties.");

            if (!properties.TryGetValue("VMId", out string vmId))
                throw new Exception("VMId is not found in the properties.");

            if (!properties.TryGetValue("VMName", out string vmName))
                throw new Exception("VMName is not found in the properties.");

            const string operation = "off";

            // The VM id from the event is sent under the VMConfigId key, and the requested power
            // operation is always off.
            var reqData = new Dictionary<string, string>
            {
                {"SubscriptionId", subscriptionId},
                {"VMConfigId", vmId},
                {"VMName", vmName},
                {"Operation", operation}
            };

            var opConfig = new VConnectResourceDecommissionOpTemplate(null, templateFile)
            {
                VConnectApiEndpoint = vConnectApiEndpoint,
                VConnectApiUsername = vConnectApiUserName,
                VConnectApiPassword = vConnectApiPassword,
                ApiUrl = "/admin/dashboard/VMPowerOperation",
                Parameters = reqData
            };

            var deployment = new DeploymentData(opConfig.GetDeploymentData());

            // Add returns the tracked entity, and its DeploymentId is what the trigger row below
            // references.
            deployment = ((IOperationsDBContext)db).Deployments.Add(deployment);

            // The status change, the deployment and the trigger are only recorded in the shared
            // context here. The caller's SaveChanges, which runs after this method returns, writes
            // them together.
            eventData.Status = BillingEventStatus.Processed;
            eventData.ProcessedTime = DateTime.UtcNow;
            eventData.ProcessedBy = StateName;

            eventsRepo.AddDeploymentTrigger(new DeploymentTriggerData
            {
                EventId = eventData.EventId,
                DeploymentId = deployment.DeploymentId,
                CreatedTime = DateTime.UtcNow,
                CreatedBy = StateName
            });
        }

        /// <summary>
        /// Fetches limited number of unprocessed events from the events table.
        /// </summary>
        /// <param name="eventsRepo">Repository to use for events</param>
        /// <returns>List of events to process</returns>
        private ICollection<IBillingEventData> FetchUnprocessedEvents(BillingEventsRepository eventsRepo)
        {
            try
            {
                // The parsed batch size is applied through Take and caps how many events one run
                // handles.
                var readBatchSize = _settings.ReadBatchSize.TryParseInt(0);

                //Process events that are received for the resources at least [EventProcessBufferTimeInMinutes] minutes ago
                var bufferTimeInMinutes = _settings.EventProcessBufferTimeInMinutes;

                // Example: with a 15-minute buffer at 12:00 UTC, only New events created before
                // 11:45 are fetched. This gives later events for the same resource time to arrive
                // before the overlap check.
                var bufferDateTime = DateTime.UtcNow.AddMinutes(-bufferTimeInMinutes);

                var events =
                    eventsRepo.GetEvents(x => x.Status == BillingEventStatus.New && x.CreatedTime < bufferDateTime)
                        .Take(readBatchSize)
                        .ToList();

                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteDebug(LogSourceName,
                        $"BillingEventsProcessor: Fetched {events.Count} events to process.");
                }

                return events;
            }
            catch (Exception ex)
            {
                var message = $"Error fetching events from billing events table. Exception: {ex}";
                // Any fetch failure is logged and turned into an empty list, so DoProcessing takes
                // its no-events path.
                agentManager.SafeLogError(LogSourceName, message);
            }

            return new List<IBillingEventData>();
        }

        private void MarkEventAsProcessed(IBillingEventData eventData, int relatedEventCount)
        {
            // The fetch reads only New events, so an event set to Skip is not picked up again. The
            // note records how many newer events caused the skip.
            eventData.Status = BillingEventStatus.Skip;
            eventData.ProcessedTime = DateTime.UtcNow;
            eventData.ProcessedBy = StateName;
            eventData.Notes = $"Process event skipped as {relatedEventCount} new events received for the same resource.";
        }

        /// <summary>
        /// Updates the last seen time to the current time
        /// </summary>
        /// <param name="events">If events have 0 items, then last usage id is not updated</param>
        private void UpdateLastSeenTime(ICollection<IBillingEventData> events)
        {
            // Stores -1 as the usage id and the current UTC time under StateName. This processor
            // tracks its progress through event status rather than through a usage id.
            stateManager.SetLastUsageIdAsync(StateName, -1, DateTime.UtcNow);

            if (BillingBuildConfigurationHelper.IsDebug() && events != null)
            {
                Log.WriteDebug(LogSourceName,
                    $"BillingEventsProcessor: Processed {events.Count} events.");
            }
        }
    }
}
