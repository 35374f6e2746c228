/*
 * Pulls subscription add-on events from WAP in batches of up to 500, starting from the last id
 * kept by the state manager. It passes each event in order to AddOnEventHandler and then records
 * the highest event id and the last event's time so the next run continues from there.
 * DoProcessing allows a run up to 20 minutes and returns true only when a batch was fetched and
 * fully processed. Fetch errors produce an empty batch, a handler error stops the batch without
 * moving the stored position, and fatal exceptions propagate.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class UsageEventsProcessor : BillingJobProcessorBase
    {
        public const string LogSourceName = "UsageEventsProcessor";
        /// <summary>
        /// Upper bound on records requested per fetch.
        /// </summary>
        private const int BatchSize = 500;
        private readonly UsageEventsProcessorSettings _settings;
        private readonly UsageProcessorSettings _upSettings;
        private readonly NotificationsSettings _notificationSettings;
        private readonly CoreSettings _coreSettings;


        /// <summary>
        /// The stored position is keyed by the log source name.
        /// </summary>
        private static string StateName => LogSourceName;

        public UsageEventsProcessor(UsageEventsProcessorSettings settings, string instanceIdentifier,
            IStateManager stateManager, IAgentManager agentManager,
            UsageProcessorSettings usageProcessorSettings, NotificationsSettings notificationSettings,
            CoreSettings coreSettings, ISelbeLixBillingRepositoryFactory repoFactory
            ) : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _upSettings = usageProcessorSettings;
            this.stateManager = stateManager;
            _notificationSettings = notificationSettings;
            _coreSettings = coreSettings;
        }

        internal override async Task<bool> DoProcessing()
        {
            var processingTask = DoProcessAsync();
            // Blocks for at most 20 minutes; a task still running, faulted or canceled by then
            // gives false.
            processingTask.Wait(TimeSpan.FromMinutes(20));

            if (processingTask.Status == TaskStatus.RanToCompletion)
            {
                return await Task.FromResult(processingTask.Result);
            }

            return await Task.FromResult(false);
        }


        private async Task<bool> DoProcessAsync()
        {
            var addOnEventsList = await FetchAddOnEventRecordsFromWap(_upSettings);

            // Empty covers both "no new events" and a failed fetch, and in both cases the state is
            // left untouched.
            if (addOnEventsList.IsNullOrEmpty())
            {
                return false;
            }

            try
            {
                return await ProcessAddOnEvents(addOnEventsList);
            }
            catch (Exception e)
            {
                // Only exceptions that IsFatal classifies as fatal are rethrown; the rest are
                // logged and the run reports false.
                var isFatal = e.IsFatal();
                var batchErrorLog = string.Empty;
                if (isFatal)
                {
                    batchErrorLog = "Fatal Exception. Aborting.";
                }

                var errorLog = string.Format("DoProcessAsync - Error Processing Batch. {0}\nException:\n{1}",
                    batchErrorLog, e);
                Log.WriteError(LogSourceName, errorLog);

                if (isFatal)
                    throw;
            }

            return false;
        }

        private async Task<AddOnEventsList> FetchAddOnEventRecordsFromWap(UsageProcessorSettings usageProcSettings)
        {
            try
            {
                var lastState = await stateManager.GetLastUsageIdAsync(StateName);
                Uri.TryCreate(
                   usageProcSettings.EndpointBaseAddress.Replace("/usage", "/billing/subscriptionAddons"),
                   UriKind.Absolute,
                   out Uri eventServiceUri);


                var client = new UsageRecordSourceService(eventServiceUri,
                    usageProcSettings.EndpointUsername,
                    usageProcSettings.EndpointPassword);

                // Requests up to BatchSize events after lastState.
                return await client.GetEventRecordsAsync<AddOnEventsList>(lastState, BatchSize);
            }
            catch (Exception ex)
            {
                var logMssg = "Error fetching UsageEventRecords from WAP Usage Event Service. Exception: " + ex;
                AgentExtensions.SafeLogError(agentManager, LogSourceName, logMssg);
                // An empty list makes DoProcessAsync return false without touching state.
                return new AddOnEventsList();
            }
        }

        private async Task<bool> ProcessAddOnEvents(AddOnEventsList addOnEventsList)
        {
            try
            {
                await ProcessAddOnEventRecords(addOnEventsList);
                // The position advances only after every record in the batch has succeeded.
                UpdateLastIdInState(StateName, addOnEventsList);
                return true;
            }
            catch (Exception e)
            {
                var errorLog =
                    $"Exception while processing AddOn Events received from WAP.\nException:\n{e}";
                Log.WriteError(LogSourceName, errorLog);
                throw;
            }
            return false;
        }

        private async Task ProcessAddOnEventRecords(AddOnEventsList addOnEventsList)
        {
            var addOnEventProcessor = new AddOnEventHandler(RepoFactory, _notificationSettings, _coreSettings);
            // Events are handled one at a time in list order. The first failure is rethrown, so
            // later events in the batch are skipped and the state is not updated.
            foreach (var addOnEvent in addOnEventsList)
            {
                try
                {
                    await addOnEventProcessor.ProcessAddOnEvent(addOnEvent);
                }
                catch (Exception e)
                {
                    var errorLog =
                        $"Exception while processing AddOn event received from WAP. Event Id: {addOnEvent.EventId} | Subscription Id: {addOnEvent.EntityParentId}\n" +
                        $"AddOn Id: {addOnEvent.Entity.AddOnId} | AddOn Instance Id: {addOnEvent.Entity.AddOnInstanceId}\nException:\n{e}";
                    Log.WriteError(LogSourceName, errorLog);
                    throw;
                }
            }
        }

        /// <summary>
        ///     Update state
        /// </summary>
        private void UpdateLastIdInState(string stateName, AddOnEventsList wapUsageEventRecords)
        {
            if (wapUsageEventRecords.Count == 0)
                return;

            // The id is the maximum, but the time comes from the list's last element. For ids 7,
            // 9, 8, lastId is 9 and the time is taken from event 8.
            var lastId = wapUsageEventRecords.Max(r => r.EventId);
            var lastEvent = wapUsageEventRecords.LastOrDefault();
            DateTime? lastNotificationEventDateTime = null;

            if (lastEvent != null)
            {
                lastNotificationEventDateTime = lastEvent.NotificationEventTimeCreated;
            }


            //fire and forget this one
            stateManager.SetLastUsageIdAsync(stateName, lastId, lastNotificationEventDateTime);
        }
    }
}
