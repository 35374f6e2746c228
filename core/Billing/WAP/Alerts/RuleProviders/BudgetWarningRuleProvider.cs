/*
 * Raises a budget warning for one subscription. Process checks that the rule has exactly three
 * conditions and sums the subscription's current-month bill. Inside a database transaction it
 * evaluates the rule against that total, then stores and queues any resulting notification. On
 * success the next check is set to the next hour; on failure the transaction is rolled back and
 * the next check stays null. The result never carries notifications, since they are already saved
 * here.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System.Linq.Expressions;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    /// <summary>
    /// Provider to generate email when Budget exceeds a certain threshold (alert condition)
    /// </summary>
    public class BudgetWarningRuleProvider : AlertRuleProviderBase
    {
        public const string RuleProviderId = "BudgetWarningPercentage";
        private static readonly string EmailTemplate = "BudgetNotificationEmailTemplate.html";

        #region Supported Threshold Resources and conditions

        /// <summary>
        /// Of these names only Resource_TotalCost is used in this class, as the single key handed
        /// to the condition evaluator.
        /// </summary>
        public const string Budget_Value = "Budget";
        public const string Budget_Threshold_Percentage = "BudgetThreshold";
        public const string Resource_TotalCost = "TotalCost";
        public const string Condition_TotalCost = "PercentageCost";

        #endregion Supported Threshold Resources and conditions

        public override AlertRuleProviderResult Process(IAlertRuleData alertRule, NotificationsSettings notificationSettings,
            ISelbeLixBillingRepository db)
        {
            // validate
            var numConditions = alertRule.Conditions.Count;
            // Checked before any database work; this exception is not caught here and reaches the
            // caller.
            if (numConditions != 3) //expected 3 conditions budget,budget% and condition on both 
            {
                throw new ApplicationException(string.Format(
                    "{0} - Expected three conditions. Found: {1}", GetType().Name, numConditions));
            }

            // get total cost for this month & project
            // condition check
            // if all conditions pass - write to notificationqueue table
            var subscriptionId = alertRule.SubscriptionID;
            var adminId = db.GetSubscriptionById(subscriptionId).AdminId;
            var cost = new BillingHistoryRepository(db).GetBillingHistoryForSubscriptions(
                db.GetCurrentMonth(), adminId, new List<string>() { subscriptionId });
            // The cast to decimal? lets a null sum be coalesced to zero on the next line, so
            // totalCost.Value below cannot throw.
            var totalCost = cost.Subscriptions.Sum(r => (decimal?)r.CurrentBillAmount);
            totalCost = totalCost ?? decimal.Zero;

            DateTime? nextCheck = null;
            using (var transaction = db.BeginTransaction())
            {
                try
                {
                    var notifications = new List<INotificationEventData>();
                    var evaluation = InternalProcess(alertRule, subscriptionId, totalCost.Value, db);
                    if (evaluation != null)
                    {
                        notifications.Add(evaluation);
                    }

                    // Adding and queueing go through the same db that opened the transaction, so
                    // the commit below covers the notification and its email item together.
                    ProcessNotifications(notifications, alertRule, notificationSettings, db);

                    db.SaveChanges();
                    transaction.Commit();

                    // Set only after a successful commit; the catch path leaves it null, which
                    // AlertRuleProviderResult reads as no next check.
                    nextCheck = db.GetNextHour();
                }
                catch (Exception ex)
                {
                    Log.WriteError(this.GetType().Name,
                        "AlertRulesProcessor - Exception while processing rule.\n" +
                        "Exception:\n" + ex);
                    // Errors are logged and swallowed rather than rethrown; the caller sees only
                    // the null NextCheck.
                    transaction.Rollback();
                }
            }

            return new AlertRuleProviderResult
            {
                Notifications = null,
                NextCheck = nextCheck
            };
        }

        private NotificationEvent InternalProcess(IAlertRuleData alertRule, string subscriptionId,
            decimal totalCost,
            ISelbeLixBillingRepository db)
        {
            var resourceValues = new Dictionary<string, object>();
            // TotalCost is the only value supplied, so any condition naming another resource gets
            // null as its compare value.
            resourceValues.Add(Resource_TotalCost, totalCost);

            // process threshold
            // Note: as of now there is only one budget percentage allowed
            // This allows us to simply query for threshold perc to get the info
            var thresholdEvaluation = AlertRuleProviderHelper.EvaluateRuleCondition(
                alertRule, resourceValues, GetType().Name);
            if (!thresholdEvaluation.IsMatch)
                return null;

            // Only the first piece of the description split on "AND" is used, and with a null user
            // id the email goes to the subscription's admin.
            var descriptions = thresholdEvaluation.MatchDescription.SplitX("AND");
            return AlertRuleProviderHelper.CreateNotificationEvent(
                alertRule, null, subscriptionId, GetType().Name, EmailTemplate,
                descriptions.FirstOrDefault(), db);
        }
    }
}
