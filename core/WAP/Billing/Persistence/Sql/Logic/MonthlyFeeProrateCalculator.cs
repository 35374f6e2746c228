/*
 * Prorates a monthly fee by the days a subscription was live within a billing cycle.
 * GetEligiblePeriod intersects the effective cycle from SubscriptionProrateHelper with the
 * subscription's created-to-deleted range. GetProratedValue then scales the fee by that period's
 * day count against feeParams.Period.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    using SelbeLix.WAP.Billing.Common;

    using System;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    /// <summary>
    /// The Monthly fee pro-rate calculator
    /// </summary>
    internal static class MonthlyFeeProrateCalculator
    {
        /// <summary>
        /// Gets the prorated monthly fee
        /// </summary>
        /// <param name="actualValue">The actual value</param>
        /// <param name="feeParams">The fee params</param>
        /// <param name="shouldProrate">if set to <c>true</c> [should prorate].</param>
        /// <returns>The Fee value</returns>
        public static decimal GetProratedValue(decimal actualValue, MonthlyFeeParams feeParams, bool shouldProrate = true)
        {
            if (!shouldProrate)
            {
                return actualValue;
            }

            var eligiblePeriod = GetEligiblePeriod(feeParams);
            if (eligiblePeriod == null)
            {
                // No overlap between the subscription's lifetime and the cycle means no fee is
                // charged.
                return decimal.Zero;
            }

            var subscriptionLifetimeInBillingCycle = eligiblePeriod.GetTotalDays();
            if (subscriptionLifetimeInBillingCycle != feeParams.Period)
            {
                // Example: a fee of 300 over a 30-day Period with 10 eligible days gives 300 / 30
                // * 10 = 100. Min keeps a period longer than Period from charging more than the
                // full fee.
                int newPeriod = Math.Min(feeParams.Period, subscriptionLifetimeInBillingCycle);
                return ((actualValue / feeParams.Period) * newPeriod);
            }

            return actualValue;
        }

        public static Period GetEligiblePeriod(MonthlyFeeParams feeParams)
        {
            var eligibleCycle = SubscriptionProrateHelper.GetEffectiveBillingCycleForSubscription(new SubscriptionProrateParams(
                   feeParams.BillingCycleStart,
                   feeParams.SubCreatedTime,
                   feeParams.IsSubDeleted,
                   feeParams.SubDeletedTime));

            var applicableDateRange = GetApplicableDateRange(feeParams);
            // A zero-length effective cycle is returned as it is, without being intersected.
            if (applicableDateRange == null || eligibleCycle.Start == eligibleCycle.End)
            {
                return new Period(eligibleCycle);
            }

            if (!applicableDateRange.Intersects(eligibleCycle))
            {
                return null;
            }

            return new Period(applicableDateRange.GetIntersection(eligibleCycle));
        }

        public static DateTimeRange GetApplicableDateRange(MonthlyFeeParams feeParams)
        {
            var toTime = feeParams.SubDeletedTime;
            if (!feeParams.IsSubDeleted)
            {
                // A subscription that is not deleted is treated as open-ended, so only the cycle
                // bounds limit the range.
                toTime = DateTime.MaxValue;
            }

            return new DateTimeRange(feeParams.SubCreatedTime, toTime);
        }
    }
}
