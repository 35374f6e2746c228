/*
 * Totals costs, fees, credits and tax over a set of subscriptions for one billing month. Each
 * subscription is summarised separately from database data: metered costs, add-on fees, minimum
 * monthly fee, one-time fee and service catalog fees. Credits and tax are then computed live when
 * the billing month is the current month, and read back from invoice line items otherwise. The
 * per-subscription results are accumulated through SummaryResult.Append, and the fees are then
 * added onto the cost totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{
    internal class CoAdminsUserUsageSummaryGenerator
    {
        public static UserCostSummary GetCoAdminSubscriptionsSummaryForUser(List<string> subscriptionIds, BillingDbContext db, DateTime billingMonth)
        {
            var result = new SummaryResult();
            // Holds the full current UTC timestamp, and it is only compared with billingMonth by
            // month.
            var currentMonth = DateTime.UtcNow;

            foreach (var subscriptionId in subscriptionIds)
            {
                // A subscription with no data yields null, which Append ignores, so it adds
                // nothing.
                var subSummary = InternalGetCoAdminSubscriptionSummary(subscriptionId, db, billingMonth, currentMonth);
                result.Append(subSummary);
            }

            // Fees are added here because the per-subscription cost totals hold only meter costs.
            // For example, billable 100, add-ons 20, minimum fee 10 and one-time fee 5 give 135.
            // Service catalog fees, tax and credits are not included in these two totals.
            var totalCost = result.TotalCost + result.TotalAddOnAmount + result.TotalMinimuMonthlyFee + result.TotalOneTimeFee;
            var totalBillableCost = result.TotalBillableCost + result.TotalAddOnAmount + result.TotalMinimuMonthlyFee + result.TotalOneTimeFee;

            return new UserCostSummary()
            {
                Month = billingMonth,
                TotalCost = totalCost,
                TotalTaxAmount = result.TotalTaxAmount,
                TotalAddOnAmount = result.TotalAddOnAmount,
                TotalMinimumMonthlyFee = result.TotalMinimuMonthlyFee,
                TotalBillableCost = totalBillableCost,
                MonthlyPlanCreditsSum = result.TotalMonthlyPlanCreditsAvailable,
                EffectiveMonthlyPlanCreditsSum = result.TotalEffectiveCredits,
                TotalOneTimeFee = result.TotalOneTimeFee,
                TotalServiceCatalogFee = result.TotalServiceCatalogFee,
            };
        }

        /// <summary>
        /// Running totals used both for a single subscription and for the sum over all
        /// subscriptions.
        /// </summary>
        private class SummaryResult
        {
            public decimal TotalCost { get; set; }
            public decimal TotalBillableCost { get; set; }
            public decimal TotalMonthlyPlanCreditsAvailable { get; set; }
            public decimal TotalEffectiveCredits { get; set; }
            public decimal TotalTaxAmount { get; set; }
            public decimal TotalAddOnAmount { get; set; }
            public decimal TotalMinimuMonthlyFee { get; set; }
            public decimal TotalOneTimeFee { get; set; }
            public decimal TotalServiceCatalogFee { get; set; }

            /// <summary>
            /// Adds every field of another result into this one, and a null argument is skipped.
            /// </summary>
            public void Append(SummaryResult x)
            {
                if (x == null) { return; }
                this.TotalCost += x.TotalCost;
                this.TotalBillableCost += x.TotalBillableCost;
                this.TotalAddOnAmount += x.TotalAddOnAmount;
                this.TotalEffectiveCredits += x.TotalEffectiveCredits;
                this.TotalMinimuMonthlyFee += x.TotalMinimuMonthlyFee;
                this.TotalMonthlyPlanCreditsAvailable += x.TotalMonthlyPlanCreditsAvailable;
                this.TotalTaxAmount += x.TotalTaxAmount;
                this.TotalOneTimeFee += x.TotalOneTimeFee;
                this.TotalServiceCatalogFee += x.TotalServiceCatalogFee;
            }
        }

        private static SummaryResult InternalGetCoAdminSubscriptionSummary(string subscriptionId, BillingDbContext db, DateTime billingMonth, DateTime currentMonth)
        {
            var result = new SummaryResult();
            // Local billable running amount used only as the tax base for the current month, and
            // it is never stored in the result.
            decimal totalCost = 0;

            // get data using 1 query - bring in pricing profile for future operations
            var subscriptionData = db.GetSubscriptionWithPricingProfile(subscriptionId);
            if (subscriptionData == null)
            {
                return null;
            }

            var pricingProfile = subscriptionData.PricingProfile;
            // Only the first promotion row found is used, and its amount seeds the available plan
            // credits that exclusive credits are added to later.
            var promoData = db.SubscriptionPromotions.FirstOrDefault(sp => sp.SubscriptionId == subscriptionId);
            if (promoData != null)
            {
                result.TotalMonthlyPlanCreditsAvailable = promoData.PromotionAmount;
            }

            // get resources costs, if any
            var meters = db.BillingMonthlyRunningSummaries.Where(bmrs => bmrs.SubscriptionId == subscriptionId && bmrs.StartTime == billingMonth).ToList();
            var totalCosts = meters.Select(tc => tc.Cost).Sum();
            var totalBillableCosts = meters.Select(bc => bc.BillableCost).Sum();

            result.TotalCost = totalCosts;
            result.TotalBillableCost = totalBillableCosts;
            // The tax base starts from billable cost rather than raw cost.
            totalCost += totalBillableCosts;

            // get add-on summaries
            var add_on_total_amount = SubscriptionAddOnUserCostSummaryGenerator.GetSubscriptionAddOnFixedFee(subscriptionId, billingMonth, false, null).Select(i => i.AddOnMonthlyFee).Sum();
            result.TotalAddOnAmount = add_on_total_amount;
            totalCost += add_on_total_amount;

            // get minimum monthly fee
            var minimumMonthlyFee = db.GetMinimumMonthlyFeeForSubscription(subscriptionId, billingMonth);
            // Only positive amounts are counted, so zero or negative minimum fees are dropped from
            // both the result and the tax base.
            if (minimumMonthlyFee > 0)
            {
                result.TotalMinimuMonthlyFee += minimumMonthlyFee;
                totalCost += minimumMonthlyFee;
            }

            // get one time fee summary
            var oneTimeFee = db.GetOneTimeFeeItems(subscriptionId, billingMonth);
            // A missing one-time fee item counts as zero.
            decimal otf = oneTimeFee != null ? oneTimeFee.BillableCost : 0;
            if (otf > 0)
            {
                result.TotalOneTimeFee += otf;
                totalCost += otf;
            }

            // get the service catalog items
            var transactionLogRepo = new ServiceCatalogTransactionLogRepository(db);
            var allTransactionLogs = transactionLogRepo.GetServiceCatalogTransactionsForSubscription(subscriptionId, billingMonth);
            // Service catalog fees are the sum of the transactions' billable amounts, and nothing
            // is added when there are no transactions.
            if (!allTransactionLogs.IsNullOrEmpty())
            {
                decimal scFee = allTransactionLogs.Sum(s => s.BillableAmount);
                result.TotalServiceCatalogFee = scFee;
                totalCost += scFee;
            }

            // get the credits summaries for the month
            if (currentMonth.IsOfSameMonth(billingMonth))
            {
                // Promotional credits are computed against metered billable cost only. Exclusive
                // credits are computed second because their calculator receives the promotional
                // amount.
                decimal monthlyPlanCredit = PromotionalCreditsCalculator.GetEffectiveCostCreditsForMonth(billingMonth, subscriptionData, totalBillableCosts, pricingProfile, db, false);
                decimal exclusiveCredits = ExclusiveCreditsCalculator.GetEffectiveExclusiveCreditsForSubscription(billingMonth, subscriptionData, totalBillableCosts, monthlyPlanCredit, db, false);
                monthlyPlanCredit += exclusiveCredits;

                result.TotalEffectiveCredits = monthlyPlanCredit;
                result.TotalMonthlyPlanCreditsAvailable += exclusiveCredits;
                // Credits are subtracted before tax is computed. For example, a base of 135 with
                // 35 in credits leaves 100 to be taxed.
                totalCost -= monthlyPlanCredit;

                // compute the tax amount
                var taxRateInfo = TaxRateInfo.ComputeTax(db, totalCost, pricingProfile.IsStandardTaxRateApplicable);
                result.TotalTaxAmount = taxRateInfo.TaxAmount;
            }
            else
            {
                var repo = new BillingInvoicesRepository(db);
                // Invoice lines are looked up by these display-name keys. Credit lines hold
                // negative amounts, so multiplying by -1 gives positive credits.
                decimal creditsAvailable = repo.GetAmountFromInvoiceLineItem(subscriptionId, billingMonth, "PromotionCreditsDisplayName") * (-1);
                decimal exclusiveCredits = repo.GetAmountFromInvoiceLineItem(subscriptionId, billingMonth, "ExclusiveCreditsDisplayName") * (-1);
                creditsAvailable += exclusiveCredits;

                result.TotalEffectiveCredits = creditsAvailable;
                result.TotalMonthlyPlanCreditsAvailable += exclusiveCredits;
                // The tax line is taken as stored, without changing its sign.
                result.TotalTaxAmount = repo.GetAmountFromInvoiceLineItem(subscriptionId, billingMonth, "StandardTaxDisplayName");
            }

            return result;
        }
    }
}
