/*
 * Prices metered usage. The monthly path first removes the month's free credit units, sized from
 * the number of days in the month, and passes what remains to the shared cost path. That path
 * raises the monthly unit price by the markup percent and divides it by 720 to get the price of
 * one unit. The class itself is a keyed price list and also holds a separate lookup by long id.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// The keyed lists come from Dictionary. MeteredResourcePricingData is each instance's own
    /// dictionary, so each database's cache (PerDbAggregatorAgentContext) holds its own prices.
    /// </summary>
    public class MeteredResourcePriceCache : Dictionary<MeteredResourcePriceCacheItemKey, List<IMeteredResourcePricingData>>
    {
        /// <summary>
        /// Id-keyed lookup kept next to the inherited keyed lists; callers fill and read it through
        /// the getter below.
        /// </summary>
        private readonly Dictionary<long, IMeteredResourcePricingData> _meteredResourcePricingData =
            new Dictionary<long, IMeteredResourcePricingData>();

        public Dictionary<long, IMeteredResourcePricingData> MeteredResourcePricingData
        {
            get { return _meteredResourcePricingData; }
        }

        public static decimal CalculateMonthlyCost(IMeteredResourcePricingData pricing, double units, DateTime month,
            DateTime subCreatedTime, string pricingHierarchy, decimal totalMarkupPercent)
        {
            int daysInMonth = month.GetDaysInMonth();
            // Example: MonthlyUnitCredits 2 in a 30-day month gives 2 * 30 * 24 = 1440 credit
            // units, so 1500 units leave 60 to bill; 1000 units leave -440, which CalculateCost
            // prices at zero.
            double allotedCreditUnits = pricing.MonthlyUnitCredits * daysInMonth * 24;
            double remainingUnits = units - allotedCreditUnits;

            return CalculateCost(pricing, remainingUnits, pricingHierarchy, totalMarkupPercent);
        }

        public static decimal CalculateCost(IMeteredResourcePricingData pricing, double billableUnits, string
            pricingHierarchy, decimal totalMarkupPercent)
        {
            // Zero or negative billable units cost nothing, so usage that credits fully cover ends
            // at zero instead of a refund.
            if (billableUnits > 0)
            {
                if (BillingBuildConfigurationHelper.IsDebug() && totalMarkupPercent > 0)
                {
                    Log.WriteWarning(typeof(MeteredResourcePriceCache).Name, $"Total mark-up percent applied: {totalMarkupPercent} \n Mapped MRP Id: {pricing.Id}");
                }
                // Example: a monthly unit price of 72 with markup 10 becomes 72 + 7.2 = 79.2, and
                // 79.2 / 720 = 0.11, so 100 billable units cost 11.
                decimal markupUnitPrice = GetMarkupMonthlyUnitPrice(totalMarkupPercent, pricing.MonthlyUnitPrice) / 720;

                return ((decimal)billableUnits * markupUnitPrice);
            }
            return 0;
        }

        static decimal GetMarkupMonthlyUnitPrice(decimal markupPercent, decimal monthlyUnitPrice)
        {
            return (monthlyUnitPrice + (monthlyUnitPrice * (markupPercent / 100)));
        }

        internal static void SetHourlyBillableCost(IMeteredResourcePricingData pricing, IBillingHourlyRecord record,
            string pricingHierarchy)
        {
            // No credits are taken off on this path: all of the hourly record's Units are billed,
            // and BillableUnits and BillableCost simply mirror Units and Cost.
            record.Cost = CalculateCost(pricing, record.Units, pricingHierarchy, record.MarkupPercent);
            record.BillableUnits = record.Units;
            record.BillableCost = record.Cost;
        }
    }
}
