/*
 * Computes prices and discount percentages from tier discount JSON on metered resource pricing.
 * Tiers are sorted by ascending Start. The first tier whose Start is at least the measured
 * quantity applies. A quantity above every Start falls through with no tier adjustment.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    public static class TierDiscountCalculator
    {
        /// <summary>
        /// Proration assumes a 30-day month. For example, a monthly price of 60 over 15 valid days
        /// gives 60 / 30 * 15 = 30.
        /// </summary>
        public static decimal GetAdjustedMonthlyUnitPrice(decimal units, int validDays, decimal addOnUnitPrice, bool shouldProrateAddOn, DateTime startTime, IMeteredResourcePricingData mrp, bool isProrateMrpUnitPriceForValidDays = true)
        {
            decimal calculatedMonthlyUnitPrice = mrp.MonthlyUnitPrice;
            if (isProrateMrpUnitPriceForValidDays)
            {
                calculatedMonthlyUnitPrice = (calculatedMonthlyUnitPrice / 30) * validDays;
            }

            if (!mrp.TierDiscountJson.IsNullOrEmpty())
            {
                TierDiscount tierDiscount = GetTierDiscountFromJson(mrp.TierDiscountJson);

                // For tiers that are not unit-based, units becomes a money amount before
                // comparison. For example, 4 units at 30 gives 120, which is checked against each
                // tier's Start.
                if (tierDiscount.IsTierBasedOnUnits == false)
                {
                    units *= calculatedMonthlyUnitPrice;
                }

                // loop through all the tier discounts and check monthlyUnitPrice * units <= tierDiscount.Start
                foreach (var tier in tierDiscount.TierDiscountRate.OrderBy(t => t.Start).ToList())
                {
                    decimal discount = tier.DiscountPercent; // this is in percentage and will be used in GetPercentage therefore no need to divide by 100
                    if (units <= tier.Start)
                    {
                        // Returning here skips the fixed-fee add-on override below.
                        return calculatedMonthlyUnitPrice + calculatedMonthlyUnitPrice.GetPercentage(discount);
                    }
                }
            }

            // The add-on override applies only when there is no tier JSON. It replaces the
            // computed price entirely, so validDays and proration have no effect in this case.
            if (mrp.ServiceType.EqualsIgnoreCaseInvarientCulture("FixedFeeAddOn") && mrp.TierDiscountJson.IsNullOrEmpty() && shouldProrateAddOn)
            {
                calculatedMonthlyUnitPrice = addOnUnitPrice;
            }

            return calculatedMonthlyUnitPrice;
        }

        /// <summary>
        /// This method compares the quantity directly, with no price conversion. For example, with
        /// tiers Start 10 at 5 and Start 100 at 10, a quantity of 50 returns 10. Empty JSON, or a
        /// quantity above every Start, returns 0.
        /// </summary>
        public static decimal GetDiscountPercentage(string tierDiscountJson, decimal quantity)
        {
            if (!tierDiscountJson.IsNullOrEmpty())
            {
                TierDiscount tierDiscount = GetTierDiscountFromJson(tierDiscountJson);

                // loop through all the tier discounts and check monthlyUnitPrice * units <= tierDiscount.Start
                foreach (var tier in tierDiscount.TierDiscountRate.OrderBy(t => t.Start).ToList())
                {
                    if (quantity <= tier.Start)
                    {
                        return tier.DiscountPercent;
                    }
                }
            }
            return 0m;
        }

        /// <summary>
        /// Both callers check for empty JSON first. JsonConvert throws on malformed input.
        /// </summary>
        private static TierDiscount GetTierDiscountFromJson(string tierDiscountJson)
        {
            // throw exception is json is not right
            return JsonConvert.DeserializeObject<TierDiscount>(tierDiscountJson);
        }
    }
}
