/*
 * Moves add-on purchase requests stored in the AddOnRequestStatusData table through provisioning
 * and quota sync against the WAP Admin API, as a billing job processor. Each DoProcessing run
 * first submits rows still at RequestInitiated. Then, for each attempt from 1 to maxAutoRetry, it
 * resyncs subscriptions that have pending rows and retries Failed and Error rows. Provisioning
 * calls AddSubscriptionAddOnAsync, after which CheckAndSyncRequestStatus syncs the subscription
 * and polls its QuotaSyncState until InSync or a timeout. It then writes the mapped status either
 * to one row by id or to every pending row of that subscription. Each step opens its own
 * repository from RepoFactory and reloads rows before changing them, and the attempt number stored
 * in RetryCount is what the Failed and Error retry queries compare with maxAutoRetry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Billing job that overrides DoProcessing and uses RepoFactory and Log from its base class.
    /// The base receives the processor settings, instance identifier, state manager, agent manager
    /// and repository factory.
    /// </summary>
    internal class AddOnRequestSyncProcessor : BillingJobProcessorBase
    {
        /// <summary>
        /// Processor settings; ReadBatchSize is parsed with TryParseInt at each query, so every
        /// read below is capped by the value current at that moment.
        /// </summary>
        private readonly AddOnRequestSyncProcessorSettings settings;
        /// <summary>
        /// notificationSettings and coreSettings are only handed to EmailHelper when an email
        /// notification is built.
        /// </summary>
        private readonly NotificationsSettings notificationSettings;
        /// <summary>
        /// Upper bound for the retry rounds in DoProcessing, the limit at which Failed and Error
        /// rows stop being retried, and the attempt at which the max-retry alert is sent.
        /// </summary>
        private readonly int maxAutoRetry;
        private readonly CoreSettings coreSettings;

        /// <summary>
        /// Source name passed to Log with most messages this processor writes.
        /// </summary>
        public static readonly String LogSourceName = "AddOnRequestSyncProcessor";

        #region Constructor

        public AddOnRequestSyncProcessor(
           AddOnRequestSyncProcessorSettings settings,
           NotificationsSettings notificationSettings,
           CoreSettings coreSettings,
           string instanceIdentifier,
           IStateManager stateManager,
           IAgentManager agentManager,
           ISelbeLixBillingRepositoryFactory repoFactory)
           : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            this.settings = settings;
            this.notificationSettings = notificationSettings;
            this.coreSettings = coreSettings;
            // Parsed once here, so a changed MaxAutoRetry setting takes effect only for a new
            // processor instance.
            maxAutoRetry = settings.MaxAutoRetry.TryParseInt();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs one pass of the whole workflow. New requests are submitted once, then each attempt
        /// i from 1 to maxAutoRetry runs a subscription resync followed by a retry of Failed and
        /// Error rows, with i as the attempt number. With maxAutoRetry 3 that is three
        /// sync-and-retry rounds in the same run; with 0 or less only the initial submission runs.
        /// </summary>
        internal override async Task<bool> DoProcessing()
        {
            try
            {
                ProcessAddOnRequests();

                for (int i = 1; i <= maxAutoRetry; i++)
                {
                    SyncAddOnRequests(i);
                    RetryErroredRequests(i);
                }
            }
            catch (Exception e)
            {
                // An exception that escapes any step is logged and swallowed, so the remaining
                // steps of this run are skipped but the method still returns normally.
                Log.WriteError(LogSourceName, "Exception when processing add-On requests.\nException:\n{0}", e.ToString());
            }

            // The result is always false, whatever the steps did.
            return await Task.FromResult(false);
        }


        #region Provision free add-on

        /// <summary>
        /// Get add-on requests which are having status = 0 (i.e. Request Initiated).
        /// Attempt to provision add-ons for such requests
        /// </summary>
        private void ProcessAddOnRequests()
        {
            try
            {
                using (var db = RepoFactory.Create())
                {
                    // Only up to ReadBatchSize rows at RequestInitiated are taken per run; the
                    // rest wait for a later run.
                    List<IAddOnRequestStatusData> unProcessedRequests =
                        db.GetAddOnRequestStatus(ad => ad.RequestStatus == AddOnStatusEnum.RequestInitiated).Take(
                            settings.ReadBatchSize.TryParseInt()).ToList();

                    if (unProcessedRequests == null)
                    {
                        return;
                    }

                    // Called with the default retryCount of 0, so a first-time failure is stored
                    // with RetryCount 0 and is then eligible for the first resend round.
                    ProcessRequests(unProcessedRequests);
                }
            }
            catch (Exception e)
            {
                // Logged and not rethrown, so DoProcessing still goes on to the retry rounds.
                string requestQueryMessage =
                    $"Exception while processing request from [dbo].[AddOnRequestStatusData] table.\nException:\n{e.ToString()}";
                Log.WriteError(LogSourceName, requestQueryMessage);
            }
        }

        /// <summary>
        /// Provision add-on for every unprocessed request iteratively
        /// </summary>
        /// <param name="unProcessedRequests"></param>
        /// <param name="retryCount"></param>
        private void ProcessRequests(IEnumerable<IAddOnRequestStatusData> unProcessedRequests, int retryCount = 0)
        {
            // Uses a repository separate from the caller's and reloads each request by id below,
            // so the changes are tracked and saved by this repository.
            using (var db = RepoFactory.Create())
            {
                // One timestamp taken before the loop is written to every row this call marks
                // Queued or Failed, even rows handled later in the batch.
                var updatedTime = DateTime.UtcNow;
                foreach (var request in unProcessedRequests)
                {
                    //Setting default value as string.Empty to prevent DSA warning
                    string message = string.Empty;

                    //get the particular request from db
                    var dataToUpdate = db.GetAddOnRequestStatus(ad => ad.Id == request.Id).FirstOrDefault();

                    if (BillingBuildConfigurationHelper.IsWapDebug())
                    {
                        message = $"Processing request id: {request.Id} from [dbo].[AddOnRequestStatusData] table.";
                        Log.WriteInfo(LogSourceName, message);
                    }

                    // Marking request as queued before its being processed
                    dataToUpdate.RequestStatus = AddOnStatusEnum.Queued;
                    dataToUpdate.UpdatedTime = updatedTime;

                    //Creating/Upgrading add-on for particular subscription using WAP Admin API
                    PlanAddOnReference addOnResponse = null;
                    // Assigned only inside the try; because the catch returns, the value is
                    // definitely assigned when it is read below.
                    OperationResult createOrUpgradeResult;
                    try
                    {
                        // Blocks on the async Admin API call because this method is synchronous.
                        // The payload is cast with as, so a success whose result is not a
                        // PlanAddOnReference leaves addOnResponse null and the instance id unset.
                        createOrUpgradeResult = WAPAdminHelper.AddSubscriptionAddOnAsync(request.SubscriptionId, request.AddOnId).GetAwaiter().GetResult();
                        addOnResponse = createOrUpgradeResult.Result as PlanAddOnReference;
                    }
                    catch (Exception e)
                    {
                        message =
                             $"Error while processing request_Id: {request.Id} from [dbo].[AddOnRequestStatusData] table.\nException:\n{e.ToString()}";
                        Log.WriteError(LogSourceName, message);
                        // Stored as Failed with this attempt number; while that number is below
                        // maxAutoRetry, RetryErroredRequests resends the row.
                        dataToUpdate.RequestStatus = AddOnStatusEnum.Failed;
                        dataToUpdate.ErrorMessage = message;
                        dataToUpdate.RetryCount = retryCount;
                        dataToUpdate.UpdatedTime = updatedTime;
                        db.SaveChanges();
                        return;
                    }

                    // When IsSuccess is false, the row is marked Failed and no sync
                    // check runs for it.
                    if (createOrUpgradeResult.IsSuccess)
                    {
                        if (addOnResponse != null)
                        {
                            // The instance id is what CheckAndSyncAddOnStatus later matches
                            // against the subscription's add-on list; rows without one are never
                            // picked by that check.
                            dataToUpdate.AddOnInstanceId = addOnResponse.AddOnInstanceId;
                        }

                        // Saved before the sync check, which reloads the row by id in its own
                        // repository and writes the final status there, so the Queued status and
                        // instance id are already persisted by then.
                        db.SaveChanges();

                        //check the status of add-on using sync api and update the status in db
                        CheckAndSyncRequestStatus(request, false, retryCount).GetAwaiter().GetResult();
                    }
                    else
                    {
                        message =
                             $"Add-on request_Id: {request.Id} from [dbo].[AddOnRequestStatusData] table was not completed.";
                        Log.WriteError(LogSourceName, message);
                        // Same Failed marking as the exception path, so the resend round treats
                        // both cases alike.
                        dataToUpdate.RequestStatus = AddOnStatusEnum.Failed;
                        dataToUpdate.ErrorMessage = message;
                        dataToUpdate.RetryCount = retryCount;
                        dataToUpdate.UpdatedTime = updatedTime;
                        db.SaveChanges();
                    }
                }
            }
        }

        #endregion

        #region Synching provisioning status

        /// <summary>
        /// Using WAP SyncSubscriptionAsync Api to sync entire subscription,
        /// Once synced, check the QuotaSyncState value for the subscription,
        /// so as to check the status of the provisioned add-on.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="isSubscription"></param>
        /// <param name="retryCount"></param>
        private async Task CheckAndSyncRequestStatus(IAddOnRequestStatusData request, bool isSubscription, int retryCount)
        {
            // isSubscription chooses the write. False updates the single row with the request's
            // id, and true updates every pending row of request.SubscriptionId. In the true case
            // the request only needs to carry the subscription id.
            using (var db = RepoFactory.Create())
            {
                // startTime is taken before the sync call, so the timeout also counts the time the
                // sync itself took.
                DateTime startTime = DateTime.UtcNow;
                string subscriptionId = request.SubscriptionId;
                string errorMessage = string.Empty;
                Subscription sub = null;

                try
                {
                    //Sync Subscription information using WAP Admin API
                    var client = WAPAdminHelper.GetWAPHelper().GetAdminClient();
                    // The loop condition checks the synced subscription before any wait, so a
                    // result that is already InSync skips polling entirely.
                    sub = await client.SyncSubscriptionAsync(subscriptionId);

                    //Get polling interval and timeout interval of subscription which have been set up in database.
                    var settings = db.GetAppSettings("AddOnRequestSyncProcessor");
                    var timeoutInterval = settings.FirstOrDefault(x => x.Key == "TimeoutIntervalSeconds").Value.TryParseInt();
                    var pollingInterval = settings.FirstOrDefault(x => x.Key == "PollingIntervalSeconds").Value.TryParseInt();

                    //Check sync status of the subscription till the sync process is completed,
                    //or till the timeout interval is reached
                    while (sub.QuotaSyncState != QuotaSyncState.InSync && DateTime.UtcNow - startTime < TimeSpan.FromSeconds(timeoutInterval))
                    {
                        //wait for some time before polling the subscription with the WAP Admin API
                        await Task.Delay(TimeSpan.FromSeconds(pollingInterval));

                        //check sync status of subscription again
                        sub = await client.GetSubscriptionAsync(subscriptionId);
                    }
                }
                catch (Exception e)
                {
                    // If the exception comes after the first sync, sub keeps its last fetched
                    // value, so the mapping below still uses that state while this error text is
                    // passed on as well.
                    errorMessage =
                        $"Error while synching Subscription_Id: {subscriptionId} from [dbo].[AddOnRequestStatusData] table.\nException:\n{e.ToString()}";
                    Log.WriteError(LogSourceName, errorMessage);
                }

                // Mapping: InSync becomes the InSync name and Syncing becomes the Syncing name.
                // Anything else becomes Error, including OutOfSync and a null sub after an
                // exception.
                string addOnStatus = string.Empty;

                //Based on sync status of subscription, update add-on provisioning status in [AddOnRequestStatusData] table.
                if (sub != null && sub.QuotaSyncState == QuotaSyncState.InSync)
                {
                    addOnStatus = QuotaSyncState.InSync.ToString();
                }
                else if (sub != null && sub.QuotaSyncState == QuotaSyncState.Syncing)
                {
                    addOnStatus = QuotaSyncState.Syncing.ToString();
                }
                else
                {
                    addOnStatus = AddOnStatusEnum.Error.ToString();
                }

                if (isSubscription)
                {
                    UpdateAddOnStatusForSubscriptionsInDb(subscriptionId, addOnStatus, db, retryCount, errorMessage);
                }
                else
                {
                    // errorMessage is empty unless the try block failed; the update methods store
                    // it only on their Failed and Error branches.
                    UpdateAddOnStatusInDb(request, addOnStatus, db, retryCount, errorMessage);
                }

                // At the last attempt, a request still Syncing or in Error triggers the max-retry
                // alert. With maxAutoRetry 3 that is attempt 3; with maxAutoRetry 0 it is the
                // first submission, whose retryCount is 0. InSync results were already emailed by
                // the update methods.
                if (retryCount == maxAutoRetry)
                {
                    if (addOnStatus == QuotaSyncState.Syncing.ToString() || addOnStatus == AddOnStatusEnum.Error.ToString())
                    {
                        SendEmailNotification(request, false, retryCount);
                    }
                }
            }
        }

        private void UpdateAddOnStatusInDb(IAddOnRequestStatusData request, string addOnStatus,
                                                                        ISelbeLixBillingRepository db, int retryCount, string errorMessage = null)
        {
            // Reloads the row by id through the caller's repository so the change is saved by that
            // repository's SaveChanges at the end.
            var dataToUpdate = db.GetAddOnRequestStatus(ad => ad.Id == request.Id).FirstOrDefault();
            DateTime updatedTime = DateTime.UtcNow;

            // Branches compare addOnStatus with enum member names, so the string must equal the
            // ToString of a QuotaSyncState or AddOnStatusEnum member; anything unmatched falls
            // through to Error.
            if (addOnStatus == QuotaSyncState.InSync.ToString())
            {
                //update add-on status to 'Provisioned'
                dataToUpdate.RequestStatus = AddOnStatusEnum.Provisioned;
                dataToUpdate.RetryCount = retryCount;
                // The success email is sent before the row is saved, from SendEmailNotification's
                // own repository.
                SendEmailNotification(dataToUpdate, true, retryCount);

                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message = $"Request id: {request.Id} from [dbo].[AddOnRequestStatusData] processed successfully.";
                    Log.WriteInfo(LogSourceName, message);
                }
            }
            else if (addOnStatus == QuotaSyncState.Syncing.ToString())
            {
                // Synching rows are picked up again by SyncAddOnRequests in a later round.
                dataToUpdate.RequestStatus = AddOnStatusEnum.Synching;
                dataToUpdate.RetryCount = retryCount;

                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message = $"Request id: {request.Id} from [dbo].[AddOnRequestStatusData] is synscing";
                    Log.WriteInfo(LogSourceName, message);
                }
            }
            else if (addOnStatus == QuotaSyncState.OutOfSync.ToString())
            {
                //update add-on status to 'OutOfSync'
                dataToUpdate.RequestStatus = AddOnStatusEnum.OutOfSync;
                dataToUpdate.RetryCount = retryCount;

                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message = $"Request id: {request.Id} from [dbo].[AddOnRequestStatusData] is out of sync";
                    Log.WriteInfo(LogSourceName, message);
                }
            }
            else if (addOnStatus == AddOnStatusEnum.Failed.ToString())
            {
                //update add-on status to 'Failed'
                dataToUpdate.RequestStatus = AddOnStatusEnum.Failed;
                dataToUpdate.ErrorMessage = errorMessage;
                dataToUpdate.RetryCount = retryCount;
            }
            else
            {
                //update add-on status to 'Error'
                dataToUpdate.RequestStatus = AddOnStatusEnum.Error;
                // Error rows are later picked up by RetryErroredRequests, which resyncs their
                // whole subscription.
                dataToUpdate.ErrorMessage = errorMessage;
                dataToUpdate.RetryCount = retryCount;
            }

            // Every branch ends with the same timestamp and a single SaveChanges.
            dataToUpdate.UpdatedTime = updatedTime;
            db.SaveChanges();
        }

        private void UpdateAddOnStatusForSubscriptionsInDb(string subscriptionId, string addOnStatus,
                                   ISelbeLixBillingRepository db, int retryCount, string errorMessage = null)
        {
            // Reads every row of the subscription in Synching, OutOfSync or Error, without a batch
            // limit. Queued, Failed and Provisioned rows are left alone, so one subscription sync
            // result is applied to all of its pending add-ons at once.
            List<IAddOnRequestStatusData> dataList = db.GetAddOnRequestStatus(ad => ad.SubscriptionId == subscriptionId
                                                                  && (ad.RequestStatus == AddOnStatusEnum.Synching || ad.RequestStatus == AddOnStatusEnum.OutOfSync
                                                                  || ad.RequestStatus == AddOnStatusEnum.Error)).ToList();
            var updatedTime = DateTime.UtcNow;

            if (addOnStatus == QuotaSyncState.InSync.ToString())
            {
                //update add-on status to 'Provisioned'
                dataList.ForEach(x =>
                {
                    x.RequestStatus = AddOnStatusEnum.Provisioned;
                    x.RetryCount = retryCount;
                    // One provisioned email is sent per row, so a subscription whose three pending
                    // add-ons become InSync produces three emails.
                    SendEmailNotification(x, true, retryCount);
                });

                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message = $"Subscription id: {subscriptionId} synced successfully.";
                    Log.WriteInfo(LogSourceName, message);
                }
            }
            else if (addOnStatus == QuotaSyncState.Syncing.ToString())
            {
                dataList.ForEach(x =>
                {
                    x.RequestStatus = AddOnStatusEnum.Synching;
                    x.RetryCount = retryCount;
                });

                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message = $"Subscription id: {subscriptionId} is synscing";
                    Log.WriteInfo(LogSourceName, message);
                }
            }
            else if (addOnStatus == QuotaSyncState.OutOfSync.ToString())
            {
                dataList.ForEach(x =>
                {
                    x.RequestStatus = AddOnStatusEnum.OutOfSync;
                    x.RetryCount = retryCount;
                });
                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message = $"Subscription id: {subscriptionId} from is out of sync";
                    Log.WriteInfo(LogSourceName, message);
                }
            }
            else if (addOnStatus == AddOnStatusEnum.Failed.ToString())
            {
                dataList.ForEach(x =>
                {
                    x.RequestStatus = AddOnStatusEnum.Failed;
                    x.ErrorMessage = errorMessage;
                    x.RetryCount = retryCount;
                });
            }
            else
            {
                dataList.ForEach(x =>
                {
                    x.RequestStatus = AddOnStatusEnum.Error;
                    x.ErrorMessage = errorMessage;
                    x.RetryCount = retryCount;
                });
            }

            // Timestamp applied after the branch so all updated rows share it, then saved in one
            // call.
            dataList.ForEach(x => x.UpdatedTime = updatedTime);

            db.SaveChanges();
        }

        #endregion

        #region AddOn Retry Mechanism

        /// <summary>
        /// process add-on status only for subscriptions which have any request with status Synching
        /// or Out of sync
        /// </summary>
        /// <param name="attemptCount"></param>
        private void SyncAddOnRequests(int attemptCount)
        {
            using (var db = RepoFactory.Create())
            {
                // Subscription ids are de-duplicated before Take, so ReadBatchSize caps the number
                // of subscriptions, not rows; two pending rows of one subscription lead to a
                // single sync call.
                var subscriptionIdList = db.GetAddOnRequestStatus(ad => ad.RetryCount < maxAutoRetry
                                                                     && ad.RequestStatus == AddOnStatusEnum.Synching || ad.RequestStatus == AddOnStatusEnum.OutOfSync)
                    .Select(s => s.SubscriptionId).Distinct().Take(
                       settings.ReadBatchSize.TryParseInt()).ToList();


                if (subscriptionIdList.IsNullOrEmpty())
                {
                    return;
                }

                // Placeholder rows carry only SubscriptionId, which is what the subscription-wide
                // path of CheckAndSyncRequestStatus uses to find and update the real rows.
                List<AddOnRequestStatusData> unsyncedList = new List<AddOnRequestStatusData>();
                foreach (var id in subscriptionIdList)
                {
                    unsyncedList.Add(new AddOnRequestStatusData { SubscriptionId = id });
                }

                // Each sync is awaited in turn, so subscriptions are handled one after another,
                // each taking up to the configured timeout.
                foreach (var request in unsyncedList)
                {
                    //check and sync the status using wap api and update the status in db
                    CheckAndSyncRequestStatus(request, true, attemptCount).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// process add-on status for add-ons which have failed or erred with retry attempts inferior to the maximum retry count
        /// or unprovisioned requests which have reached the maximum retry count
        /// </summary>                                                          
        /// <param name="attemptCount"></param>                                                           
        private void RetryErroredRequests(int attemptCount)
        {
            using (var db = RepoFactory.Create())
            {
                // All three lists are materialized before any retry runs, so a row changed by the
                // resend or resync in this call is not picked up again by the later lists until
                // the next round.
                var addOnRequestsToRetry =
                    db.GetAddOnRequestStatus(
                        ad => ad.RetryCount < maxAutoRetry && ad.RequestStatus == AddOnStatusEnum.Failed)
                        .Take(settings.ReadBatchSize.TryParseInt())
                        .ToList();

                // Error rows are retried per subscription, with ids de-duplicated before the batch
                // limit is applied.
                var subscriptionIdList =
                    db.GetAddOnRequestStatus(
                        ad => ad.RetryCount < maxAutoRetry && ad.RequestStatus == AddOnStatusEnum.Error)
                        .Select(s => s.SubscriptionId).Distinct().Take(
                       settings.ReadBatchSize.TryParseInt()).ToList();

                // Rows that have used all their retries, are not Provisioned and did get an
                // instance id are checked against the add-on list, which can mark them Provisioned
                // without another API call.
                var failedAddOnRequests = db.GetAddOnRequestStatus(ad => ad.RetryCount == maxAutoRetry
                                                                && ad.RequestStatus != AddOnStatusEnum.Provisioned
                                                                && ad.AddOnInstanceId != null)
                                                                .Take(settings.ReadBatchSize.TryParseInt()).ToList();

                // Order within a round: resend Failed rows, then resync Error subscriptions, then
                // check exhausted rows.
                if (!addOnRequestsToRetry.IsNullOrEmpty())
                {
                    ResendAddOnRequest(attemptCount, addOnRequestsToRetry);
                }

                if (!subscriptionIdList.IsNullOrEmpty())
                {
                    RetrySynching(attemptCount, subscriptionIdList);
                }

                if (!failedAddOnRequests.IsNullOrEmpty())
                {
                    CheckAndSyncAddOnStatus(failedAddOnRequests);
                }
            }
        }

        /// <summary>
        /// Retry provisioning add-ons which are having status Failed
        /// </summary>
        /// <param name="attemptCount"></param>
        /// <param name="addOnRequestsToRetry"></param>
        private void ResendAddOnRequest(
            int attemptCount, IEnumerable<IAddOnRequestStatusData> addOnRequestsToRetry)
        {
            if (BillingBuildConfigurationHelper.IsWapDebug())
            {
                var message =
                            $"Retry number: {attemptCount}.\nAttempting to re-submit failed Add-On requests from [dbo].[AddOnRequestStatusData].";
                Log.WriteInfo(LogSourceName, message);
            }

            // attemptCount becomes the RetryCount stored on each row. With maxAutoRetry 3, a row
            // that keeps failing is stored with 1, then 2, then 3, and at 3 the Failed query no
            // longer selects it.
            ProcessRequests(addOnRequestsToRetry, attemptCount);
        }

        /// <summary>
        /// Retry checking add-on status for subscriptions having requests with status Error
        /// </summary>
        /// <param name="attemptCount"></param>
        /// <param name="subscriptionIdList"></param>
        private void RetrySynching(int attemptCount, List<string> subscriptionIdList)
        {
            // Same placeholder approach as SyncAddOnRequests: only SubscriptionId is set, and the
            // real rows are found by CheckAndSyncRequestStatus.
            List<AddOnRequestStatusData> dataList = new List<AddOnRequestStatusData>();
            foreach (var id in subscriptionIdList)
            {
                dataList.Add(new AddOnRequestStatusData { SubscriptionId = id });
            }

            foreach (var request in dataList)
            {
                if (BillingBuildConfigurationHelper.IsWapDebug())
                {
                    var message =
                                $"Retry number: {attemptCount}.\nAttempting to re-sync Add-On requests for Subscription Id: {request.SubscriptionId}.";
                    Log.WriteInfo(LogSourceName, message);
                }

                //check and sync the status using wap api and update the status in db
                CheckAndSyncRequestStatus(request, true, attemptCount).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Marks requests as provisioned when the add-on with the same instance id, subscription id and add-on id
        /// is found in the subscription add-on list
        /// </summary>
        /// <param name="requests"></param>
        private void CheckAndSyncAddOnStatus(IEnumerable<IAddOnRequestStatusData> requests)
        {
            // Uses its own repository and reloads each row by id, so only rows that match are
            // changed and saved.
            using (var db = RepoFactory.Create())
            {
                foreach (var request in requests)
                {
                    try
                    {
                        //Check if the add-on has been assigned in the customer database
                        var toUpdate = db.GetAddOnRequestStatus(ad => ad.Id == request.Id).FirstOrDefault();
                        // A match needs the instance id, subscription id and add-on id together.
                        // Only a non-empty result marks the row Provisioned, and no email is sent
                        // from this path.
                        if (db.GetAddOnList(s => s.AddOnInstanceId == toUpdate.AddOnInstanceId
                              && s.SubscriptionId == toUpdate.SubscriptionId && s.AddOnId == toUpdate.AddOnId).Any())
                        {
                            //Add-on has been successfully provisioned, update the status
                            toUpdate.RequestStatus = AddOnStatusEnum.Provisioned;
                            toUpdate.UpdatedTime = DateTime.UtcNow;
                            db.SaveChanges();
                        }
                    }
                    catch (Exception e)
                    {
                        var successMessage =
                            $"Error while getting add-on details for add-on Id: {request.AddOnId} .\nException:\n{e.ToString()}";
                        Log.WriteError(LogSourceName, successMessage);
                        db.SaveChanges();
                        return;
                    }
                }
            }
        }
        #endregion

        #region Email Notification
        private void SendEmailNotification(IAddOnRequestStatusData request, bool isProvisioned, int retryCount)
        {
            // Opens its own repository for the subscription lookup and the EmailHelper, separate
            // from any repository the caller holds.
            using (var db = RepoFactory.Create())
            {
                string instanceId = string.Empty;
                ISubscriptionData sub = db.GetSubscriptionById(request.SubscriptionId);

                var emailhelper = new EmailHelper(notificationSettings, coreSettings, db);

                // ShouldSendEmail is checked per subscription before either email; when it is
                // false, nothing is sent and nothing is logged.
                if (!emailhelper.ShouldSendEmail(request.SubscriptionId))
                {
                    return;
                }

                try
                {
                    // The alert goes out when the request is not provisioned and retryCount has
                    // reached maxAutoRetry. A call with isProvisioned false and a lower retryCount
                    // sends nothing.
                    if (!isProvisioned && retryCount >= maxAutoRetry)
                    {
                        emailhelper.SendMaxRetryOfAddOnAlert(sub.AdminId, request.SubscriptionId, sub.SubscriptionName, request.AddOnName);
                    }
                    else if (isProvisioned)
                    {
                        // instanceId is declared outside the try so the error log below can
                        // include it; an empty id is passed on as null.
                        instanceId = request.AddOnInstanceId.IsNullOrEmpty() ? null : request.AddOnInstanceId;
                        emailhelper.SendNewAddOnSubscriptionEmailMessage(sub.AdminId, request.SubscriptionId,
                                   sub.SubscriptionName, request.AddOnName, instanceId, request.AddOnId);
                    }
                }
                catch (Exception e)
                {
                    // Sending errors are logged and swallowed, so the status updates that called
                    // this method go on to save their rows.
                    string message = "Error while sending email notification for Add-On purchase." +
                                    "\nAdd-On details: User Id- " + sub.AdminId + ", Subscription Id- " + request.SubscriptionId +
                                    ", Subscription Name- " + sub.SubscriptionName + ", Add-On Name- " +
                                    request.AddOnName + ", Add-On instance Id- " + instanceId + ".\nException:\n " + e.ToString();

                    SelbeLix.WAP.Billing.Common.Log.WriteError("GeneralTasksProcessor", message);
                }
            }
        }

        #endregion

        #endregion
    }
}
