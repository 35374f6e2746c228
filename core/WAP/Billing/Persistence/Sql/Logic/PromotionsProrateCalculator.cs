using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    /// <summary>
    /// Works out the days a promotion covers within a billing cycle and scales credit to them.
    /// </summary>
    static class PromotionsProrateCalculator
    {
        public static decimal GetProratedValue(this decimal actualValue, PromoCreditParams promoParams)
        {
            Period p = GetEligiblePeriod(promoParams);

            if (p == null)
            {
                return 0;
            }

            // Compares covered days with the promotion period; when they match, the full amount
            // applies.
            var totalDays = p.GetTotalDays();

            // No pro-rating if promo started from the first day
            if (totalDays != promoParams.Period)
            {
                // For example a 100 credit over a 30-day period with 12 covered days gives 100 /
                // 30 * 12 = 40.
                int periodToConsider = Math.Min(promoParams.Period, totalDays);
                if (periodToConsider == 0)
                    return 0;
                // Simple unity rule of three is used to calculate the pro-rated value
                return actualValue / promoParams.Period * periodToConsider;
            }
            return actualValue;
        }

        public static Period GetEligiblePeriod(PromoCreditParams promoParams)
        {
            // The cycle is first trimmed to the subscription's lifetime, from creation to
            // deletion, within the month.
            var effectiveBillingCycle = SubscriptionProrateHelper.GetEffectiveBillingCycleForSubscription(new SubscriptionProrateParams(promoParams.BillingCycleStart, promoParams.SubCreatedTime, promoParams.IsSubDeleted, promoParams.SubDeletedTime));
            var applicableDateRange = GetApplicableDateRange(promoParams);
            if (applicableDateRange == null)
            {
                // Types with no date range cover the whole effective cycle.
                return new Period(effectiveBillingCycle);
            }
            if (!(applicableDateRange.Intersects(effectiveBillingCycle)))
            {
                return null;
            }
            return new Common.DataContracts.Period(applicableDateRange.GetIntersection(effectiveBillingCycle));
        }
        /// <summary>
        /// Returns a DateTimeRange over which a Promo Credit is applied. For a time-related promo credit, it
        /// will the tenant creation time to the end of n'th day starting from the creation day. n is the period defined in the promoCreditParams.
        /// 
        /// For all other type of promo credits, returns null.
        /// </summary>
        public static DateTimeRange GetApplicableDateRange(PromoCreditParams promoCreditParams)
        {
            PromotionTypeEnum promoType = promoCreditParams.PromotionType;
            if (promoType == PromotionTypeEnum.Unlimited || promoType == PromotionTypeEnum.FixedInDollars || promoType == PromotionTypeEnum.FixedInPercentage)
            {
                return null;
            }

            var startDate = promoCreditParams.SubCreatedTime.GetDateTimeAtMidNight();
            // A zero period collapses to a single instant at midnight; otherwise the range ends
            // one second before midnight n days after creation.
            var endDate = promoCreditParams.Period == 0 ?
                          startDate :
                          startDate.AddDays(promoCreditParams.Period).AddSeconds(-1);
            return new DateTimeRange(startDate, endDate);
        }
    }
}
