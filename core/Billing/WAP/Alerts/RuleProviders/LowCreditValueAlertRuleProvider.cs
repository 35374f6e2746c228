using System;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Billing.WAP.Services;
using System.Linq;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    /// <summary>
    /// Evaluates each tenant's remaining prepaid credit, less the spending accrued since the
    /// balance was last read, against a rule with exactly two credit-balance conditions.
    /// </summary>
    public class LowCreditValueAlertRuleProvider : AlertRuleProviderBase
    {
        private static readonly string EmailTemplate = "LowCreditValueNotificationEmailTemplate.html";

        public const string RuleProviderId = "LowCreditValue";

        public const string Resource_CreditBalance = "CreditBalance";

        /// <summary>
        /// These names double as the rule parameter keys the mapper reads and writes, so renaming
        /// them changes the stored and portal form.
        /// </summary>
        public const string Condition_LessThan = "CreditBalanceLessThan";
        public const string Condition_GreaterThan = "CreditBalanceGreaterThan";

        /// <summary>
        /// Processes the AlertRule against the current usage and returns back the notifications that should be sent.
        /// </summary>
        /// <param name="alertRule">Alert rule to evalaute</param>
        /// <param name="notificationSettings">Notification settings that will be used to derive the notifications to be sent out</param>
        /// <returns>Notifications that should be sent out as a result of processing the Alert rule</returns>
        public override AlertRuleProviderResult Process(IAlertRuleData alertRule, NotificationsSettings notificationSettings, ISelbeLixBillingRepository db)
        {
            // The rule must carry exactly the two conditions built by LowCreditValueRuleMapper;
            // any other count stops processing before any user is touched.
            if (alertRule.Conditions.Count != 2)
                throw new ApplicationException(string.Format("{0} - Expected two conditions. Found: {1}", this.GetType().Name, alertRule.Conditions.Count));
            if (alertRule.Applicability != AlertApplicability.AllSubscriptions)
                throw new NotImplementedException(string.Format("{0} rule has not been implemented for individual subscriptions", RuleProviderId));

            var utcNow = DateTime.UtcNow;
            // Only users not already notified for this rule within the last 15 minutes are loaded,
            // which stops the same alert repeating on consecutive runs.
            var usageCreditsDatas = db.GetUserCreditsNotNotifiedFor(utcNow.AddMinutes(-15), alertRule.Id);
            foreach (IUserCreditsData userCreditsData in usageCreditsDatas)
            {
                // Each user gets a separate transaction, so notifications and the LastNotified
                // fields are committed together or not at all for that user.
                using (var transaction = db.BeginTransaction())
                {
                    try
                    {
                        List<INotificationEventData> notifications = new List<INotificationEventData>();
                        NotificationEvent notification = ProcessRuleForUser(alertRule, userCreditsData, db);
                        if (notification != null)
                            notifications.Add(notification);

                        ProcessNotifications(notifications, alertRule, notificationSettings, db);
                        db.SaveChanges();

                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        Log.WriteError(this.GetType().Name, "AlertRulesProcessor - Exception while processing rule.\nException:\n" + e.ToString());
                        transaction.Rollback();
                        // A failure for one user is logged and processing moves on to the
                        // remaining users.
                        continue;
                    }
                }
            }

            //  The rule data in the alert is not used in this provider.
            //  So, there is nothing to check in the alert rule itself.
            //  OTOH, we cant say when the next check should be.
            DateTime? nextCheck = DateTime.UtcNow.AddHours(1);
            // Debug builds recheck every minute instead of every hour.
            if (BillingBuildConfigurationHelper.IsDebug())
                nextCheck = DateTime.UtcNow.AddMinutes(1);

            // Notifications are persisted by ProcessNotifications inside each transaction, so none
            // are returned here.
            return new AlertRuleProviderResult()
            {
                Notifications = null,
                NextCheck = nextCheck,
            };
        }

        private NotificationEvent ProcessRuleForUser(IAlertRuleData alertRule, IUserCreditsData userCreditData, ISelbeLixBillingRepository db)
        {
            if (!IsTimeToCheckUserBalance(userCreditData))
                return null;

            var userId = userCreditData.UserId;

            // Each call queries the co-admin subscriptions and this month's cost summary.
            var netExpense = GetNetExpenseOfUserAfterOfferCredits(userId, db, userCreditData.ISOCurrencySymbol);

            //  The usage credit data has the credit balance as computed in the previous call to PW.
            //  Since that the end of that, we may have accrued some more expense
            //  Hence, we deduce the net expense from the current balance
            var localBalance = Math.Max(userCreditData.CreditBalance - netExpense, 0);

            Dictionary<string, object> availableComparableResourcesAndValues = new Dictionary<string, object>();
            availableComparableResourcesAndValues.Add(Resource_CreditBalance, localBalance);

            ConditionMatchResult result = AlertRuleProviderHelper.EvaluateRuleCondition(alertRule, availableComparableResourcesAndValues, this.GetType().Name);
            if (!result.IsMatch)
                return null;

            //  This returns null when notifications shouldn't be sent out because of the MinimumTriggerFrequency value set in the alert rule
            //  The details of the all the conditions in this rule match are logged.
            NotificationEvent notification = AlertRuleProviderHelper.CreateNotificationEvent(
                alertRule, userId, alertRule.SubscriptionID, this.GetType().Name, EmailTemplate, result.MatchDescription, db);

            //  Store information regarding the last notifications generated
            userCreditData.LastNotifiedTime = DateTime.UtcNow;
            // These are set even when CreateNotificationEvent returned null, which still resets
            // the 15-minute window for this user.
            userCreditData.LastNotifiedAlertRuleId = alertRule.Id;

            return notification;
        }

        private bool IsTimeToCheckUserBalance(IUserCreditsData userCreditData)
        {
            //  Since every user must have some credits, everyone must be checked every time the alert rules are processed
            return true;
        }

        private decimal GetNetExpenseOfUserAfterOfferCredits(string userId, ISelbeLixBillingRepository db, string currencySymbol)
        {
            DateTime currentMonth = db.GetCurrentMonth();

            // Cost is summed over every subscription where the user is a co-admin, not only
            // subscriptions the user owns.
            var subscriptionIds = SubscriptionsService.GetCoAdminSubscriptionsFromWap(userId).Select(cs => cs.SubscriptionID).ToList();
            UserCostSummary userCostSummary = db.GetUserCostSummary(userId, currentMonth, subscriptionIds, currencySymbol);
            // Plan credits offset billable cost plus tax; for a cost of 50, tax of 10 and credits
            // of 20 the net expense is 40, and it goes negative when credits exceed cost plus tax.
            decimal netExpense = userCostSummary.TotalBillableCost + userCostSummary.TotalTaxAmount - userCostSummary.EffectiveMonthlyPlanCreditsSum;
            return netExpense;
        }
    }
}
