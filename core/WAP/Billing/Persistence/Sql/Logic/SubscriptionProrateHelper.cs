namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    using SelbeLix.WAP.Billing.Common;
    using System;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    internal static class SubscriptionProrateHelper
    {
        /// <summary>
        /// The range is inclusive at both ends and defaults to the full calendar month of
        /// BillingCycleStart.
        /// </summary>
        public static DateTimeRange GetEffectiveBillingCycleForSubscription(
            SubscriptionProrateParams subscriptionProrateParams)
        {
            /*
             * This API computes the effective billing cycle start and end dates for a subscription. The billing cycle defaults to calendar month,
             * but the subscription creation and deletion dates can shorten the cycle as per the logic below
             * For eg: for a subscription that was created yesterday and was not deleted, the billing cycle is yesterday - last day of the month,
             * whereas with the subscription that was created this month and is deleted today, the billing cycle is creation day - today 23:59:59.
             */

            DateTime startTime = subscriptionProrateParams.BillingCycleStart.GetDateTimeAtThisMonth();
            // This end is the last day of the month as GetDateTimeForLastDayInThisMonth returns
            // it, with no end-of-day adjustment as made for deletion below.
            DateTime endTime = subscriptionProrateParams.BillingCycleStart.GetDateTimeForLastDayInThisMonth();
            
            //If the subscription was created during the aggregation cycle to be processed, the aggregation start time is the subscription start time
            if (subscriptionProrateParams.SubCreatedTime.IsOfSameMonth(subscriptionProrateParams.BillingCycleStart))
            {
                startTime = subscriptionProrateParams.SubCreatedTime.GetDateTimeAtMidNight();
            }

            //If the subscription was deleted, change the aggregation end time to the day end of the subscription deleted date 
            if (subscriptionProrateParams.IsSubDeleted && subscriptionProrateParams.SubDeletedTime.IsOfSameMonth(subscriptionProrateParams.BillingCycleStart))
            {
                // For example, deleted 10 May 14:00 gives 11 May 00:00, minus 1 s, which is 10 May
                // 23:59:59.
                var subDeletedMidNight = subscriptionProrateParams.SubDeletedTime.GetDateTimeAtMidNight().AddDays(1);
                endTime = subDeletedMidNight.AddSeconds(-1);
            }

            return new DateTimeRange(startTime, endTime);
        }
    }
}
