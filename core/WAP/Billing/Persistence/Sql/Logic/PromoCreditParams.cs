/*
 * Holds the inputs for one promotional credit calculation for a subscription in one billing month.
 * The constructor copies the subscription's id, creation and deletion details alongside the credit
 * amount, period, promotion type and percentage flag. BillingCycle derives a month-long date range
 * from the cycle start.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    public class PromoCreditParams
    {
        /// <summary>
        /// The subscription must not be null because it is dereferenced at once. Its values are
        /// read only here, so later changes to that object do not show up in these properties.
        /// </summary>
        public PromoCreditParams(ISubscriptionData subscription, decimal credit, int period, DateTime month, PromotionTypeEnum promotionType, bool promoCreditInPercentage = false)
        {
            this.SubscriptionId = subscription.SubscriptionId;
            this.Credit = credit;
            this.Period = period;
            this.SubCreatedTime = subscription.CreatedTime;
            this.SubDeletedTime = subscription.DeletedTime;
            this.IsSubDeleted = subscription.IsDeleted;
            this.BillingCycleStart = month;
            this.PromotionType = promotionType;
            this.PromoCreditInPercentage = promoCreditInPercentage;
        }

        public string SubscriptionId { get; private set; }

        public decimal Credit { get; private set; }

        public int Period { get; private set; }

        public DateTime SubCreatedTime { get; private set; }

        public DateTime SubDeletedTime { get; private set; }

        public bool IsSubDeleted { get; private set; }

        public bool PromoCreditInPercentage { get; private set; }
        /// <summary>
        /// If the start of the billing cycle is at the begening of the month its assumed that it ends at the last day of the month.
        /// </summary>
        public DateTime BillingCycleStart { get; private set; }

        public DateTimeRange BillingCycle
        {
            get
            {
                // A new range is built on each read. Its end is taken from BillingCycleStart, so
                // it always stays in step with that start.
                return new DateTimeRange(BillingCycleStart, BillingCycleStart.GetDateTimeForLastDayInThisMonth());
            }
        }

        /// <summary>
        /// This is the only property that callers can reassign after construction.
        /// </summary>
        public PromotionTypeEnum PromotionType { get; set; }
    }
}
