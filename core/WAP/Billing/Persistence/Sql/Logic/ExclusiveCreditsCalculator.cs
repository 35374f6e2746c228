namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelbeLix.WAP.Billing.Common;

    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

    /// <summary>
    /// Calculator class for Exclusive Credits
    /// </summary>
    public class ExclusiveCreditsCalculator
    {      
        /// <summary>
        /// Returns if promotions feature is enabled.
        /// </summary>
        /// <param name="db">The database context</param>
        /// <returns>true if promotions feature is enabled, otherwise false.</returns>
        private static bool IsPromotionsFeatureEnabled(ISelbeLixBillingRepository db)
        {
            var isPromotionsFeatureEnabled = false;
            // A missing setting leaves the feature off.
            var setting = db.GetAppSetting("Features", "IsPromotionsFeatureEnabled");
            if (setting != null)
            {
                isPromotionsFeatureEnabled = setting.Value.TryParseBool();
            }

            return isPromotionsFeatureEnabled;
        }

        /// <summary>
        /// Gets the net present effective exclusive credits for subscription
        /// </summary>
        /// <param name="billingCycle">The billing cycle</param>
        /// <param name="subscription">The subscription</param>
        /// <param name="billableCostAfterMrpOffer">The Resource cost</param>
        /// <param name="effectiveOfferCredits">The offer credits</param>
        /// <param name="db">The database context</param>
        /// <returns>The effective exclusive credits</returns>
        public static decimal GetEffectiveExclusiveCreditsForSubscription(DateTime billingCycle,
            ISubscriptionData subscription,
            decimal billableCostAfterMrpOffer,
            decimal effectiveOfferCredits,
            ISelbeLixBillingRepository db,
            bool isInvoiceGeneration = false)
        {
            // The returned value is discarded; only the call itself happens here.
            db.GetCurrentMonth();

            var exclusiveCredits = db.GetExclusiveSubscriptionCredits(subscription.SubscriptionId);
            // No exclusive credits means no discount, and the feature setting is not read.
            if (exclusiveCredits.IsNullOrEmpty())
            {
                return decimal.Zero;
            }

            return GetNetEffectiveExclusiveCredits(db, exclusiveCredits, billableCostAfterMrpOffer,
                    subscription, effectiveOfferCredits, billingCycle, isInvoiceGeneration);
        }

        /// <summary>
        /// Gets the net effective exclusive credits.
        /// </summary>
        /// <param name="db">The database context</param>
        /// <param name="exclusiveCredits">The exclusive credits</param>
        /// <param name="billableCostAfterMrpOffer">The charge</param>
        /// <param name="subscription">The subscription</param>
        /// <param name="effectiveOfferCredits">The offer credits</param>
        /// <returns>The net effective exclusive credits.</returns>
        private static decimal GetNetEffectiveExclusiveCredits(ISelbeLixBillingRepository db,
                IEnumerable<IExclusiveSubscriptionCreditsData> exclusiveCredits,
                decimal billableCostAfterMrpOffer,
                ISubscriptionData subscription,
                decimal effectiveOfferCredits,
                DateTime billingCycle,
                bool isInvoiceGeneration)
        {
            decimal effectiveExclusiveCredits = default(decimal);
            // With promotions disabled nothing is credited and no balance is drawn down.
            if (!IsPromotionsFeatureEnabled(db))
            {
                return effectiveExclusiveCredits;
            }

            var minimumFee = db.GetMinimumMonthlyFeeForSubscription(subscription.SubscriptionId,billingCycle);
            var addOnFixedFee = db.GetSubscriptionAddOnFixedFeeForSubscription(subscription.SubscriptionId, billingCycle).Sum(i => i.AddOnMonthlyFee);
            var oneTimeFeeItems = db.GetOneTimeFeeItems(subscription.SubscriptionId, billingCycle);
            var OneTimeFeeBillableCost = oneTimeFeeItems == null ? decimal.Zero : oneTimeFeeItems.BillableCost;
            var serviceCatalogRepo = new ServiceCatalogTransactionLogRepository (db);
            var serviceCatalogTransactionList = serviceCatalogRepo.GetServiceCatalogTransactionsItemList(subscription.SubscriptionId, billingCycle);
            var serviceCatalogTransactionFee = serviceCatalogTransactionList.Sum(i => i.BillableCost);
            // During invoice generation the passed cost is used alone; otherwise minimum, add-on,
            // one-time and service catalog fees are added on top.
            var charge = isInvoiceGeneration ? billableCostAfterMrpOffer : billableCostAfterMrpOffer + minimumFee + addOnFixedFee + OneTimeFeeBillableCost + serviceCatalogTransactionFee;
            // Only the part of the charge not already covered by offer credits can be met by
            // exclusive credits.
            var exclusiveCreditRequired = charge - effectiveOfferCredits;
            // Nothing is left to cover when offer credits meet or exceed the charge.
            if(exclusiveCreditRequired <= decimal.Zero)
            {
                return decimal.Zero;
            }
            var remainingCreditRequired = exclusiveCreditRequired;
            foreach (var exclusiveCredit in exclusiveCredits)
            {
                // This call overwrites the subscription's CreatedTime and DeletedTime with the
                // credit's own dates, so the caller's subscription object is changed for every
                // credit.
                var promoCreditParams = GetPromoCreditParamsForSubscription(billingCycle,
                    exclusiveCredit,
                    subscription);

                var proratedPromoCredit = PromotionsProrateCalculator.GetProratedValue(promoCreditParams.Credit, promoCreditParams);
                // The returned period is discarded.
                PromotionsProrateCalculator.GetEligiblePeriod(promoCreditParams);
                var creditTypeId = promoCreditParams.PromotionType;
                // Empty or negative credit balances are skipped before any drawdown.
                if (promoCreditParams.Credit <= decimal.Zero)
                {
                    continue;
                }

                //Note: exclusive credit with absolute no of hours
                if (creditTypeId == PromotionTypeEnum.AbsoluteExclusiveHours)
                {
                    // An absolute credit covers at most the remaining charge; e.g. 50 required
                    // against a balance of 80 compensates 50.
                    var compensatedCharge = Math.Min(remainingCreditRequired, promoCreditParams.Credit);
                    effectiveExclusiveCredits = effectiveExclusiveCredits + compensatedCharge;
                    remainingCreditRequired -= compensatedCharge;
                    if (isInvoiceGeneration)
                    {
                        // Drawdown happens only at invoice generation, so previews never change
                        // the stored balance.
                        db.UpdateExclusiveSubscriptionCreditAmount(exclusiveCredit.Id, creditTypeId, -compensatedCharge);
                    }

                }
                //Note: exclusive credit with percentage of hours
                else if (new[] { PromotionTypeEnum.PercentageExclusiveHours, PromotionTypeEnum.PercentageOnPlan }.Contains(creditTypeId))
                {
                    // Each percentage credit is taken from the whole required amount, limited to
                    // what earlier credits left.
                    var compensatedCharge = Math.Min(remainingCreditRequired, exclusiveCreditRequired.GetPercentage(promoCreditParams.Credit));
                    effectiveExclusiveCredits = effectiveExclusiveCredits + compensatedCharge;
                    remainingCreditRequired -= compensatedCharge;
                    if (isInvoiceGeneration)
                    {
                        db.UpdateExclusiveSubscriptionCreditAmount(exclusiveCredit.Id, creditTypeId, -compensatedCharge);
                    }

                }
                else if (creditTypeId == PromotionTypeEnum.AbsoluteOnPlan)
                {
                    // Only this type uses the prorated credit, and its balance is never drawn
                    // down.
                    var compensatedCharge = Math.Min(remainingCreditRequired, proratedPromoCredit);
                    effectiveExclusiveCredits = effectiveExclusiveCredits + compensatedCharge;
                    remainingCreditRequired -= compensatedCharge;
                }
            }

            // The total is capped at the required amount; balances drawn down above never sum
            // to more than this cap.
            return Math.Min(exclusiveCreditRequired, effectiveExclusiveCredits);
        }

        /// <summary>
        /// Gets the promo credit parameters for the subscription
        /// The creation date of the exclusive credit is considered as effective start date
        /// </summary>
        /// <param name="billingCycle">The current billing cycle</param>
        /// <param name="exclusiveCredits">The subscription credits</param>
        /// <param name="subscription">The subscription</param>
        /// <returns>The Promo credit params</returns>
        private static PromoCreditParams GetPromoCreditParamsForSubscription(DateTime billingCycle,
            IExclusiveSubscriptionCreditsData exclusiveCredits,
            ISubscriptionData subscription)
        {            
            var exclusiveCreditEffectiveStartDate = exclusiveCredits.CreatedTime;            
            // The credit's creation month length is passed as the period used for the eligibility
            // check.
            var billingCylceToUseForPromoEligibilityCheck = exclusiveCreditEffectiveStartDate.GetDaysInMonth();
            subscription.CreatedTime = exclusiveCreditEffectiveStartDate;
            // A credit with no expiry is treated as lasting 30 days from its creation.
            subscription.DeletedTime = exclusiveCredits.ExpiryDate == null
                ? exclusiveCreditEffectiveStartDate.AddDays(30)
                : exclusiveCredits.ExpiryDate.Value;

            return new PromoCreditParams(subscription, exclusiveCredits.Credits, billingCylceToUseForPromoEligibilityCheck, billingCycle, exclusiveCredits.PromotionType);           
        }      

        /// <summary>
        /// Gets the resource usage cost for period for the promotion
        /// </summary>
        /// <param name="subscriptionId">The subscription id</param>
        /// <param name="eligiblePeriod">The promo eligible period</param>
        /// <param name="db">The database context</param>
        /// <returns>The resource usage cost for period for promotion</returns>
        private static decimal GetUsageCostForPromoPeriodForSubscription(string subscriptionId, Period eligiblePeriod, BillingDbContext db)
        {
            // DefaultIfEmpty makes an empty match sum to zero instead of failing.
            var usage = db.BillingHourlyRecords
                .Where(h => h.SubscriptionId == subscriptionId && h.StartTime >= eligiblePeriod.StartDate && h.EndTime <= eligiblePeriod.EndDate)
                .Select(h => h.BillableCost)
                .DefaultIfEmpty().Sum(h => h);

            return usage;
        }
    }
}
