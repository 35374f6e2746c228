/*
 * Adds a minimum monthly fee entry for each non-deleted subscription whose pricing profile has the
 * fee applicable and that has no entry ending at the current cycle. Subscriptions are scanned only
 * when the most recently processed fee entry ended before that cycle. One repository instance
 * serves the whole scan, and each fee is saved on its own. DoProcessing always returns false, so
 * the base loop makes a single pass per scheduled run, and errors are logged, not thrown.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class MinimumMonthlyFeeAggregator : BillingJobProcessorBase
    {
        public static readonly string LogSourceName = "MinimumMonthlyFeeAggregator";
        private readonly MinimumMonthlyFeeAggregatorSettings settings;
        private readonly NotificationsSettings notificationsSettings;
        public MinimumMonthlyFeeAggregator(MinimumMonthlyFeeAggregatorSettings settings,
             NotificationsSettings _notificationsSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            this.settings = settings;
            this.notificationsSettings = _notificationsSettings;
        }
        internal async override Task<bool> DoProcessing()
        {
            try
            {
                using (var db = RepoFactory.Create())
                {
                    var subscriptionMinimumMonthlyFee = db.GetLastProcessedMinimumMonthlyFeeForSubscription();
                    // currentCycle comes from GetDateTimeAtMidNight on the UTC now. It is both the
                    // cut-off for the last processed entry and the exact EndTime that
                    // ProcessSubscriptions looks for.
                    var currentCycle = DateTime.UtcNow.GetDateTimeAtMidNight();

                    // With no fee entry recorded at all, the pass ends without scanning any
                    // subscription.
                    if (subscriptionMinimumMonthlyFee == null)
                    {
                        return await Task.FromResult(false);
                    }
                    if (subscriptionMinimumMonthlyFee.EndTime < currentCycle)
                    {
                        // ToList loads the subscriptions before the loop, which then runs further
                        // queries and saves on the same repository.
                        var subscriptions = db.GetSubscriptions(x => !x.IsDeleted).ToList();
                        ProcessSubscriptions(subscriptions, currentCycle, db);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the queries or the scan is logged and swallowed here, so the
                // base loop's retry budget and backoff never see it.
                var errMessage = string.Format("Exception when adding Subscription in [dbo].[SubscriptionMinimumMonthlyFeeLog] table.\n" +
                    "Exception:\n{0}", e);
                Log.WriteError(LogSourceName, errMessage);
            }
            // Returning false ends the base loop after this one pass.
            return await Task.FromResult(false);
        }

        private void ProcessSubscriptions(IEnumerable<ISubscriptionData> subscriptionsToProcess, DateTime currentCycle, ISelbeLixBillingRepository db)
        {
            foreach (var sub in subscriptionsToProcess)
            {
                // EndTime is compared for exact equality with currentCycle, so a subscription that
                // already has an entry for this cycle is skipped when the scan is repeated.
                var subMinimumMonthlyFee = db.GetMinimumMonthlyFeeForSubscription(i => i.SubscriptionId == sub.SubscriptionId && i.EndTime == currentCycle);

                if (subMinimumMonthlyFee == null)
                {
                    //Checking whether minimum monthly fee is applicable for Subscription
                    var pricingProfile = sub.GetPricingProfile();
                    // An existing entry for the cycle is checked first; the pricing profile is
                    // read only for subscriptions that still lack one.
                    if (pricingProfile.IsMinimumMonthlyFeeApplicable)
                    {
                        AddMinimumMonthlyFeeForSubscription(sub.SubscriptionId, db);
                    }
                }
            }
        }
        /// <summary>
        /// Each subscription is inserted and saved separately, and a failure is logged with its id,
        /// so the loop goes on to the remaining subscriptions.
        /// </summary>
        private void AddMinimumMonthlyFeeForSubscription(string subscriptionId, ISelbeLixBillingRepository db)
        {
            try
            {
                db.AddMinimumMonthlyFeeForSubscription(subscriptionId);
                db.SaveChanges();
            }
            catch (Exception e)
            {
                var errMessage = string.Format("Exception when adding minimum monthly fee for subscription '{0}'. \n" +
                    "Exception:\n{1}", subscriptionId, e);
                Log.WriteError(LogSourceName, errMessage);
            }
        }
    }
}
