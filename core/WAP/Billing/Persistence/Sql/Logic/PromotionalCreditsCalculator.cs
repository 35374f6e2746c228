/*
 * Works out the promotional credit a subscription receives for one billing month.
 * GetEffectiveCostCreditsForMonth and GetPromotionsForMonth build PromoCreditParams from the
 * subscription's promotion and the pricing profile, then pass them to GetNetEffectiveCredits. That
 * method checks the feature flag, totals the month's costs and caps the credit at that total.
 * Usage promotions cost only the hourly usage inside the promotion window, while other types
 * prorate the credit over the days of the billing cycle, using PromotionsProrateCalculator.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    public class PromotionalCreditsCalculator
    {
        /// <summary>
        /// A missing setting means disabled; a present value is turned into a bool by TryParseBool.
        /// </summary>
        private static bool IsPromotionsFeatureEnabled(ISelbeLixBillingRepository db)
        {
            var isEnabled = false;
            var IsPromotionsFeatureEnabled = db.GetAppSetting("Features", "IsPromotionsFeatureEnabled");
            if (IsPromotionsFeatureEnabled != null)
            {
                isEnabled = IsPromotionsFeatureEnabled.Value.TryParseBool();
            }
            return isEnabled;
        }
        public static decimal GetEffectiveCostCreditsForMonth(DateTime billingCycle, ISubscriptionData subscription, decimal billableCostAfterMrpOffer, IPricingProfileData pricingProfile, ISelbeLixBillingRepository db, bool isInvoiceGeneration = false )
        {
            var currentMonth = db.GetCurrentMonth();

            // SingleOrDefault throws when a subscription has more than one promotion row, so at
            // most one is expected per subscription.
            var subProps = (db.GetSubscriptionPromotions(s => s.SubscriptionId == subscription.SubscriptionId)).SingleOrDefault();
            if (subProps == null) //No promo credits
            {
                return 0;
            }

            var promoCreditParams = GetPromoCreditParams(billingCycle, subProps, pricingProfile, subscription);
            return GetNetEffectiveCredits(db, billableCostAfterMrpOffer, pricingProfile, promoCreditParams, subscription, billingCycle, isInvoiceGeneration);
        }


        /// <summary>
        /// Filters credit rows by subscription and by the year and month of StartTime, materializes
        /// them with ToList, then sums CreditAmount in memory; no matching rows gives 0.
        /// </summary>
        private static decimal GetCostCreditsForAPastBillingCycle(BillingDbContext db, SubscriptionData subscription, DateTime billingMonth)
        {
            return db.SubscriptionCreditsApplied
                    .Where(s => s.SubscriptionId == subscription.SubscriptionId && s.StartTime.Year == billingMonth.Year && s.StartTime.Month == billingMonth.Month).ToList()
                    .Sum(x => x.CreditAmount);
        }


        /// <summary>
        /// Get Net or effective credits to be applied if the Total should be gretaer than 0
        /// </summary>
        private static decimal GetNetEffectiveCredits(ISelbeLixBillingRepository db, decimal billableCostAfterMrpOffer, IPricingProfileData pricingProfile, PromoCreditParams promoCreditParams, ISubscriptionData subscription, DateTime billingCycle, bool isInvoiceGeneration)
        {
            decimal netEffectiveCredits = 0;
            decimal creditValue = 0;

            // With the feature off, no fees are read and the credit is 0.
            if (!IsPromotionsFeatureEnabled(db))
            {
                return netEffectiveCredits;
            }

            // Scales the credit to the overlap of cycle and window. For example, Period 30, Credit
            // 90 and a 10-day overlap give 90 / 30 * 10 = 30, and no overlap gives 0.
            var promoCredit = promoCreditParams.Credit.GetProratedValue(promoCreditParams);

            var minimumMontlyFeeValue = db.GetMinimumMonthlyFeeForSubscription(subscription.SubscriptionId, billingCycle);
            
            var addOnFees = db.GetSubscriptionAddOnFixedFeeForSubscription(subscription.SubscriptionId, billingCycle).Select(i => i.AddOnMonthlyFee).Sum();
            
            
            var oneTimeFeeItem = db.GetOneTimeFeeItems(subscription.SubscriptionId, billingCycle);
            // A month without a one-time fee item contributes 0.
            var oneTimeFees = oneTimeFeeItem != null ? oneTimeFeeItem.BillableCost : 0;

            
            ServiceCatalogTransactionLogRepository srRepo = new ServiceCatalogTransactionLogRepository(db);
            var serviceRequests = srRepo.GetServiceCatalogTransactionsItemList(subscription.SubscriptionId, billingCycle).Select(i => i.BillableCost).Sum();


            if (promoCreditParams.PromotionType == Common.Contracts.PromotionTypeEnum.Usage)
            {
                // The window starts at midnight on the subscription's creation day, runs for
                // PromotionPeriod days and is clipped to the billing cycle; no overlap means no
                // credit.
                var eligiblePeriod = PromotionsProrateCalculator.GetEligiblePeriod(promoCreditParams);
                if (eligiblePeriod == null)
                {
                    return 0;
                }

                var subscriptionUsageCost = GetUsageCostForPromoPeriod(subscription.SubscriptionId, eligiblePeriod, db);
                var totalCost = subscriptionUsageCost + minimumMontlyFeeValue + addOnFees + oneTimeFees + serviceRequests;
                // Uses the unprorated credit, so a fixed usage credit is not scaled to the days of
                // the window.
                creditValue = GetCreditValue(promoCreditParams, totalCost, promoCreditParams.Credit);
                netEffectiveCredits = Math.Min(totalCost, creditValue);
            }
            else
            {
                // During invoice generation the other fees are not added, so the total is the
                // billable cost passed in.
                decimal totalCost = isInvoiceGeneration ? billableCostAfterMrpOffer : (billableCostAfterMrpOffer + minimumMontlyFeeValue + addOnFees + oneTimeFees + serviceRequests);

                creditValue = GetCreditValue(promoCreditParams, totalCost, promoCredit);
                // The cap keeps the credit within the cost: a credit of 100 on a total of 60 gives
                // 60.
                netEffectiveCredits = Math.Min(totalCost, creditValue);

            }

            return netEffectiveCredits;
        }

        /// <summary>
        /// For percentage profiles the credit argument is ignored, and promoCreditParams.Credit is
        /// taken as a percent of the total, so 15 on 200 gives 30.
        /// </summary>
        private static decimal GetCreditValue(PromoCreditParams promoCreditParams, decimal totalCost, decimal credit)
        {
            decimal creditValue = credit;
            if (promoCreditParams.PromoCreditInPercentage)
            {
                creditValue = ((totalCost * promoCreditParams.Credit) / 100);
            }
            return creditValue;
        }

        private static PromoCreditParams GetPromoCreditParams(DateTime billingCycle, ISubscriptionPromotionData subProps, IPricingProfileData pricingProfile, ISubscriptionData subscription)
        {
            // Non-usage promotions prorate over the days of the billing month; usage promotions
            // use PromotionPeriod, which also sets the length of their window.
            var period = billingCycle.GetDaysInMonth();
            if (subProps.PromotionType == PromotionTypeEnum.Usage)
            {
                period = subProps.PromotionPeriod;
            }
            var promoCreditParams = new PromoCreditParams(subscription, subProps.PromotionAmount, period, billingCycle, subProps.PromotionType, pricingProfile.PromoCreditInPercentage);
            return promoCreditParams;
        }

        public static PromotionDetails GetPromotionsForMonth(BillingDbContext db, decimal billableCostAfterMrpOffer, SubscriptionPromotionData subProps, SubscriptionData subscription, IPricingProfileData pricingProfile, DateTime billingCycle)
        {
            var promoParams = GetPromoCreditParams(billingCycle, subProps, pricingProfile, subscription);
            // Runs as outside invoice generation, so the month's fees are always added to the
            // billable cost.
            var effectiveCost = GetNetEffectiveCredits(db, billableCostAfterMrpOffer, pricingProfile, promoParams, subscription, billingCycle, false);
            // A null window means the promotion does not overlap the cycle, so no credit is
            // reported.
            var eligiblePeriod = PromotionsProrateCalculator.GetEligiblePeriod(promoParams);
            if (eligiblePeriod == null)
            {
                return new PromotionDetails
                {
                    PromoCredit = 0,
                    PromoType = pricingProfile.PromotionType
                };
            }

            var promoCredit = new PromotionDetails
            {
                StartDate = eligiblePeriod.StartDate,
                EndDate = eligiblePeriod.EndDate,
                PromoCredit = effectiveCost,
                PromoType = pricingProfile.PromotionType
            };
            return promoCredit;
        }

        private static decimal GetUsageCostForPromoPeriod(string subscriptionId, Period eligiblePeriod, ISelbeLixBillingRepository db)
        {
            DateTime start = eligiblePeriod.StartDate;
            DateTime end = eligiblePeriod.EndDate;

            // Only hourly records lying wholly inside the window count, so a record crossing
            // either edge is left out; DefaultIfEmpty makes an empty result sum to 0.
            var usageCost = db.GetBillingHourlyRecords(h => h.SubscriptionId == subscriptionId
                        && h.StartTime >= start
                        && h.EndTime <= end , null, null).Select(h => h.BillableCost).DefaultIfEmpty().Sum(h => h);

            return usageCost;
        }
    }
}
