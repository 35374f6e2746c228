/*
 * Checks one subscription's current-month bill against a single cost condition and records an
 * email notification when it matches. Process looks up the subscription's admin, totals
 * CurrentBillAmount from that admin's billing history for the subscription, and passes the total
 * to InternalProcess, which evaluates the rule with it as the TotalCost resource. Evaluation,
 * notification handling and saving share one transaction, so a failure there rolls back that run's
 * changes and is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    public class UsageExceedsLimitRuleProvider : AlertRuleProviderBase
    {
        private static readonly string EmailTemplate = "UsageNotificationEmailTemplate.html";

        public const string RuleProviderId = "UsageExceedsValue";

        public const string Resource_TotalCost = "TotalCost";

        public const string Condition_TotalCost = "Value";

        /// <summary>
        /// Processes the AlertRule against the current usage and returns back the notifications that should be sent.
        /// </summary>
        /// <param name="alertRule">Alert rule to evalaute</param>
        /// <param name="notificationSettings">Notification settings that will be used to derive the notifications to be sent out</param>
        /// <returns>Notifications that should be sent out as a result of processing the Alert rule</returns>
        public override AlertRuleProviderResult Process(IAlertRuleData alertRule, NotificationsSettings notificationSettings, ISelbeLixBillingRepository db)
        {
            // The condition count is checked before any data is read, and this throw sits outside
            // the try, so a malformed rule reaches the caller instead of being logged.
            if (alertRule.Conditions.Count != 1)
                throw new ApplicationException(string.Format("{0} - Expected one condition. Found: {1}", this.GetType().Name, alertRule.Conditions.Count));

            var subscriptionId = alertRule.SubscriptionID;
            var subscription = db.GetSubscriptionById(subscriptionId);
            var adminId = subscription.AdminId;

            // History is requested for the admin and only this subscription, for the month the
            // repository reports as current.
            var billingHistory = new BillingHistoryRepository(db).GetBillingHistoryForSubscriptions(db.GetCurrentMonth(), adminId,
                new List<string> { subscriptionId });

            var subscriptions = billingHistory.Subscriptions;
            // The nullable cast makes Sum skip null amounts; with no subscriptions listed the
            // total is zero.
            var totalCost = subscriptions.Sum(r => (decimal?)r.CurrentBillAmount) ?? 0;

            // nextCheck is assigned only after Commit succeeds, so a failed run returns a null
            // NextCheck.
            DateTime? nextCheck = null;
            using (var transaction = db.BeginTransaction())
            {
                try
                {
                    List<INotificationEventData> notifications = new List<INotificationEventData>();
                    NotificationEvent notification = InternalProcess(alertRule, subscriptionId, totalCost, db);
                    if (notification != null)
                        notifications.Add(notification);

                    // Notifications are handed to ProcessNotifications inside the transaction,
                    // which is why the returned result's Notifications stays null.
                    ProcessNotifications(notifications, alertRule, notificationSettings, db);
                    db.SaveChanges();

                    transaction.Commit();

                    nextCheck = db.GetNextHour();
                }
                catch (Exception e)
                {
                    Log.WriteError(this.GetType().Name, "AlertRulesProcessor - Exception while processing rule.\nException:\n" + e.ToString());
                    transaction.Rollback();
                }
            }

            return new AlertRuleProviderResult()
            {
                Notifications = null,
                NextCheck = nextCheck,
            };
        }

        private NotificationEvent InternalProcess(IAlertRuleData alertRule, string subscriptionId, decimal? totalCost, ISelbeLixBillingRepository db)
        {
            Dictionary<string, object> availableComparableResourcesAndValues = new Dictionary<string, object>();
            // The total is offered under TotalCost, the same resource name the budget warning
            // mapper's conditions compare.
            availableComparableResourcesAndValues.Add(Resource_TotalCost, totalCost);

            ConditionMatchResult result = AlertRuleProviderHelper.EvaluateRuleCondition(alertRule, availableComparableResourcesAndValues, this.GetType().Name);
            if (!result.IsMatch)
                return null;

            //  For this type of alert, it should be sent out to the admin and not the tenant.
            string userId = null;

            // A null userId is passed here, unlike the low credit provider, which passes the id of
            // the user being checked.
            NotificationEvent notification = AlertRuleProviderHelper.CreateNotificationEvent(
                alertRule, userId, subscriptionId, this.GetType().Name, EmailTemplate, result.MatchDescription, db);

            return notification;
        }
    }
}
