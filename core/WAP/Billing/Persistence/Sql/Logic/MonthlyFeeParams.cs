/*
 * Gathers the inputs for one month's fee: a subscription id, its creation and deletion state, a
 * credit, a period and the start of the billing month. Three constructors fill these from a
 * subscription, an add-on or a minimum-monthly-fee record, and the billing cycle is derived from
 * the stored start each time it is read.
 */
using System;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    public class MonthlyFeeParams
    {
        public string SubscriptionId { get; private set; }

        public decimal Credit { get; private set; }

        public int Period { get; private set; }

        public DateTime SubCreatedTime { get; private set; }

        public DateTime SubDeletedTime { get; private set; }

        public bool IsSubDeleted { get; private set; }

        public DateTime BillingCycleStart { get; private set; }

        /// <summary>
        /// Built anew on every read, from BillingCycleStart to the value
        /// GetDateTimeForLastDayInThisMonth returns for it.
        /// </summary>
        public DateTimeRange BillingCycle
        {
            get { return new DateTimeRange(BillingCycleStart, BillingCycleStart.GetDateTimeForLastDayInThisMonth()); }
        }

        public MonthlyFeeParams(ISubscriptionData subscription, decimal credit, int period, DateTime month)
        {
            SubscriptionId = subscription.SubscriptionId;
            Credit = credit;
            Period = period;
            SubCreatedTime = subscription.CreatedTime;
            SubDeletedTime = subscription.DeletedTime;
            IsSubDeleted = subscription.IsDeleted;
            // The month is stored exactly as passed and is not moved to the first day.
            BillingCycleStart = month;
        }

        /// <summary>
        /// The id is the add-on's SubscriptionId, so its fee is keyed to that subscription.
        /// </summary>
        public MonthlyFeeParams(ISubscriptionAddOnData addOnreference, decimal credit, int period, DateTime month)
        {
            SubscriptionId = addOnreference.SubscriptionId;
            Credit = credit;
            Period = period;
            SubCreatedTime = addOnreference.CreatedTime;
            SubDeletedTime = addOnreference.DeletedTime;
            IsSubDeleted = addOnreference.IsDeleted;
            BillingCycleStart = month;
        }

        /// <summary>
        /// No credit is passed, so Credit keeps its default of 0.
        /// </summary>
        public MonthlyFeeParams(ISubscriptionMinimumMonthlyFeeData minimumMonthlyFeeData, int period, DateTime month)
        {
            SubscriptionId = minimumMonthlyFeeData.SubscriptionId;
            Period = period;
            SubCreatedTime = minimumMonthlyFeeData.CreatedTime;
            SubDeletedTime = minimumMonthlyFeeData.SubscriptionDeletedTime;
            IsSubDeleted = minimumMonthlyFeeData.IsSubscriptionDeleted;
            BillingCycleStart = month;
        }
    }
}
