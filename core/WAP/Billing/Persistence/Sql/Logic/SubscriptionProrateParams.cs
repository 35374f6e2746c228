/*
 * Carries the inputs SubscriptionProrateHelper uses to shorten a calendar-month billing cycle.
 * SubDeletedTime is consulted only when IsSubDeleted is true, and all values are set once in the
 * constructor.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    using System;

    internal class SubscriptionProrateParams
    {
        public SubscriptionProrateParams(DateTime billingCycleStart, DateTime subCreatedTime, bool isSubDeleted, DateTime subDeletedTime)
        {
            BillingCycleStart = billingCycleStart;
            SubCreatedTime = subCreatedTime;
            IsSubDeleted = isSubDeleted;
            SubDeletedTime = subDeletedTime;
        }

        public DateTime BillingCycleStart { get; private set; }

        public DateTime SubCreatedTime { get; private set; }

        public bool IsSubDeleted { get; private set; }

        public DateTime SubDeletedTime { get; private set; }
    }
}
