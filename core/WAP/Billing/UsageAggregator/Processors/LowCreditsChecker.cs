/*
 * Suspends or re-enables WAP subscriptions according to each owner's remaining credit, but only
 * when the auto-suspend setting is on. Subscriptions are grouped by their admin user, and each
 * user with an enabled credit record has the net expense after offer credits subtracted from the
 * credit balance. A non-positive remainder disables all of that user's subscriptions, while a
 * positive one re-enables only those this checker suspended. Changes are saved, and one mail per
 * user lists the subscriptions whose state changed. Before any user is processed, a one-time step
 * recorded in app settings enables the checker on all credit records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class LowCreditsChecker : BillingJobProcessorBase
    {
        public static readonly string LogSourceName = "LowCreditsChecker";
        /// <summary>
        /// Mail templates for the two outcomes. AddEmailToQueue picks one from the zero-credit flag
        /// it receives.
        /// </summary>
        public static readonly string SuspendedEmailTemplateFileName = "SubscriptionSuspendedNotificationTemplate.html";
        public static readonly string ActivatedEmailTemplateFileName = "SubscriptionActivatedNotificationTemplate.html";
        private readonly NotificationsSettings notificationsSettings;
        private readonly bool isAutoSuspendSubscription;
        private readonly CoreSettings coreSettings;

        public LowCreditsChecker(LowCreditsCheckerSettings settings, NotificationsSettings _notificationsSettings, CoreSettings _coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory) : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            // Parsed once at construction with a false default, so a missing or unparsable value
            // makes DoProcessing return immediately without opening a repository.
            this.isAutoSuspendSubscription = settings.IsAutoSuspendSubscriptionOnLowCredit.TryParseBool(false);
            this.notificationsSettings = _notificationsSettings;
            this.coreSettings = _coreSettings;
        }

        internal async override Task<bool> DoProcessing()
        {
            if(!isAutoSuspendSubscription)
            {
                return await Task.FromResult<bool>(false);
            }
            
            using(var db = RepoFactory.Create())
            {
                // Runs before grouping, so users enabled by the one-time step are already
                // processed in this same run.
                this.UpdatingCustomerLevelLowCreditsCheckerForExistingUser(db);

                // Get Vendor Subscriptions
                var vendorSubscriptions = db.GetSubscriptions().Select(x => new { SubscriptionId = x.SubscriptionId, UserId = x.AdminId }).ToList();

                //1. Group by userid
                //2. Get vendor subscriptions for each user
                var vendorSubscriptionsDict = new Dictionary<string, List<string>>();
                // Builds a map from owner to subscription list. For example, rows (A,s1), (A,s2)
                // and (B,s3) give A:[s1,s2] and B:[s3].
                foreach (var subscription in vendorSubscriptions)
                {
                    if (!vendorSubscriptionsDict.ContainsKey(subscription.UserId))
                    {
                        vendorSubscriptionsDict.Add(subscription.UserId, new List<string>());
                    }
                    vendorSubscriptionsDict[subscription.UserId].Add(subscription.SubscriptionId);
                }

                foreach (var userId in vendorSubscriptionsDict.Keys)
                {
                    // A failure for one user, including one rethrown from the subscription task,
                    // is logged, and the loop moves on to the next user.
                    try
                    {
                        var userSubscriptions = vendorSubscriptionsDict[userId];

                        // Process subscriptions for each user, Suspend/Activate the subscription, if applicable
                        ProcessForUser(userId, userSubscriptions, db);
                    }
                    catch(Exception ex)
                    {
                        Log.WriteError(LogSourceName, "Exception when processing user: {0}.\nException:\n{1}", userId, ex.ToString());
                    }
                }

                return await Task.FromResult<bool>(false);
            }
        }

        /// <summary>
        /// Returns without changes when the user has no credit record or its checker flag is off,
        /// since FirstOrDefault then yields null.
        /// </summary>
        private void ProcessForUser(string userId, List<string> userSubscriptions, ISelbeLixBillingRepository db)
        {
            var lowCreditsCheckData = db.GetUserCredits(x => x.UserId == userId && x.IsLowCreditsCheckerEnabled).FirstOrDefault();
            if (lowCreditsCheckData == null)
            {
                return;
            }

            var userCoAdminSubscriptions = SubscriptionsService.GetCoAdminSubscriptionsFromWap(userId);
            // A null co-admin result is passed on as a null id list rather than an empty one.
            List<string> userAllSubscriptionIds = userCoAdminSubscriptions == null ? null : userCoAdminSubscriptions.Select(cs => cs.SubscriptionID).ToList();

            //if a customer credit has been set to balance below the net bill, a new subscription of vendor won't get suspended as only expenses already incurred are considered
            decimal netExpenseOfUser = db.GetNetExpenseOfUserAfterOfferCredits(userId, null, userAllSubscriptionIds);

            // The remainder is clamped at zero, so the flag is true exactly when the balance does
            // not exceed the expense. Balance 100 and expense 100 give 0 (zero credit); 100 and 80
            // give 20 (not zero).
            bool isZeroCredit = Math.Max(lowCreditsCheckData.CreditBalance - netExpenseOfUser, 0) <= 0;

			// If the task faults, Wait rethrows the error as an AggregateException, which reaches
			// the per-user catch in DoProcessing.
			var task = this.EnableOrDisableSubscriptionsOfUser(userId, userSubscriptions, isZeroCredit, db);

			// The wait lasts until the task has ended, so the shared db context is not used by the
			// task once this method returns.
			task.Wait();

			if (!task.IsCompleted) Log.WriteError(LogSourceName, "Error suspending/activating subscriptions of user: {0}\nTask Status: {1}\nException:\n{2}", userId, task.Status, task.Exception);
        }

        /// <summary>
        /// Handles the subscriptions one after another, awaiting each admin call. Only
        /// subscriptions whose state actually changed are added to the mail list.
        /// </summary>
        private async Task EnableOrDisableSubscriptionsOfUser(string userId, List<string> subscriptionIds, bool isZeroCredit, ISelbeLixBillingRepository db)
        {
            List<string> subscriptionsToMail = new List<string>();
            var adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();

            foreach (var subscriptionId in subscriptionIds)
            {
                try
                {
                    bool isStateChanged = await ProcessSubscription(subscriptionId, userId, isZeroCredit, db, adminClient);

                    if (isStateChanged)
                    {
                        subscriptionsToMail.Add(subscriptionId);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError(LogSourceName, "Error suspending/activating subscription {0} of user '{1}'\nException:\n{2}", subscriptionId, userId, ex);
                }
            }

            // Persists the SuspendedBy updates before mailing. The second save stores anything the
            // email helper adds through the same repository.
            db.SaveChanges();

            // Add mail to queue
            AddEmailToQueue(userId, subscriptionsToMail, isZeroCredit, db);
            db.SaveChanges();
        }

        /// <summary>
        /// Returns true only when this call changed the subscription's state. A NotFound response
        /// skips the subscription, and other admin-client errors propagate to the caller's
        /// per-subscription catch. Failures of the disable or enable call itself are logged here
        /// and reported as no change.
        /// </summary>
        private static async Task<bool> ProcessSubscription(string subscriptionId, string userId, bool isZeroCredit, ISelbeLixBillingRepository db, AdminManagementClient adminClient)
        {
            var subscriptionInDb = db.GetSubscriptionById(subscriptionId);
            AdminSubscription subscription = null;

            try
            {
                subscription = await adminClient.GetSubscriptionAsync(subscriptionId);
            }
            catch (ManagementClientException ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    if (Log.LogLevel <= LogLevelEnum.Debug)
                    {
                        Log.WriteDebug(LogSourceName, "No subscription found with id {0}. User Id: {1}", subscriptionId, userId);
                    }
                    // Subscription not found, hence skip mailing
                    return false;
                }
                else
                {
                    throw;
                }
            }

            var state = subscription.State;

            if (isZeroCredit)
            {
                try
                {
                    // With zero credit, every subscription not already Suspended is disabled and
                    // tagged with this checker's marker, whatever suspended it before.
                    if (state == SubscriptionState.Suspended) return false;
                    await adminClient.DisableSubscriptionAsync(subscriptionId);
                    subscriptionInDb.SuspendedBy = "LowCreditChecker";
                    return true;
                }
                catch (Exception ex)
                {
                    string error = string.Format("On Zero credit. Error suspending subscription {0} of User '{1}'.\nException:\n{2}", subscriptionId, userId, ex.ToString());
                    Log.WriteError(LogSourceName, error);
                    return false;
                }
            }
            else
            {
                try
                {
                    // Re-enables only subscriptions tagged by this checker that are not already
                    // Active, so a subscription that InvoiceNotifier suspended stays suspended
                    // here. The tag is then cleared to an empty string.
                    if (subscriptionInDb.SuspendedBy != "LowCreditChecker" || state == SubscriptionState.Active) return false;
                    await adminClient.EnableSubscriptionAsync(subscriptionId);
                    subscriptionInDb.SuspendedBy = string.Empty;
                    return true;
                }
                catch (Exception ex)
                {
                    string error = string.Format("Error activating subscription {0} of User '{1}'.\nException:\n{2}", subscriptionId, userId, ex.ToString());
                    Log.WriteError(LogSourceName, error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends nothing for a null or empty list. Otherwise it sends one mail for the user with
        /// the subscription ids joined by ", ", so [s1, s2] becomes "s1, s2".
        /// </summary>
        private void AddEmailToQueue(string userId, List<string> subscriptionIds, bool isSubscriptionSuspended, ISelbeLixBillingRepository db)
        {
            if (subscriptionIds.IsNullOrEmpty())
            {
                return;
            }

            DateTime now = DateTime.UtcNow;
            string mailSubject;
            string templateFileName;
            string mailTitle;

            if (isSubscriptionSuspended)
            {
                mailSubject = "Low User Credit - Subscription(s) Suspended";
                templateFileName = SuspendedEmailTemplateFileName;
                mailTitle = "Subscription(s) Suspended";
            }
            else
            {
                mailSubject = "User Credit Recharged - Subscription(s) Activated";
                templateFileName = ActivatedEmailTemplateFileName;
                mailTitle = "Subscription(s) Activated";
            }

            var tags = new Dictionary<string, string>
            {
                { "<%MailTitle%>", mailTitle},
                { "<%Timestamp%>", now.ToString("yyyy-MM-dd HH:mm") },
                { "<%UserId%>", userId },
                { "<%SubscriptionIdList%>", string.Join(", ", subscriptionIds) }
            };

            string mailBody = MailBodyGenerator.GetMailBody(templateFileName, tags);

            EmailHelper emailHelper = new EmailHelper(this.notificationsSettings, this.coreSettings, db);
            emailHelper.SendMail(userId, mailSubject, mailBody, null, null, null);
        }

        /// <summary>
        /// One-time update guarded by an app-setting flag. If the stored value already parses as
        /// true, the method returns. Otherwise it enables the checker on all credit records, then
        /// adds the flag or overwrites its value. If the final save fails, the update runs again on
        /// a later run.
        /// </summary>
        private void UpdatingCustomerLevelLowCreditsCheckerForExistingUser(ISelbeLixBillingRepository db)
        {
            string appSettingsGroup = "DbMigration";
            string appSettingsKey = "IsCustomerLevelLowCreditsCheckerUpdatedForExistingUser_20170112";

            var appSetting = db.GetAppSetting(appSettingsGroup, appSettingsKey);
            if (appSetting != null && appSetting.Value.TryParseBool(false))
                return;

            UpdateCustomerLevelLowCreditsChecker(db);

            if (appSetting == null)
                db.AddAppSetting(new AppSettingData() { Group = appSettingsGroup, Key = appSettingsKey, Value = Boolean.TrueString, UpdatedByUser = "System" });
            else
                appSetting.Value = true.ToString();

            db.SaveChanges();
        }

        private static void UpdateCustomerLevelLowCreditsChecker(ISelbeLixBillingRepository db)
        {
            // The predicate accepts every row, so every credit record is loaded and gets the flag
            // set.
            db.GetUserCredits(c => true).ToList().ForEach(x => x.IsLowCreditsCheckerEnabled = true);
            db.SaveChanges();
        }
    }
}
