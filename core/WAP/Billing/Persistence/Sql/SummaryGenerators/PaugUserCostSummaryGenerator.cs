/*
 * Builds one admin user's cost summary for a month across their subscriptions. A raw SQL query
 * sums that month's running-summary rows per subscription, in the currency of the first
 * subscription's pricing profile. When subscription ids are passed, those subscriptions are added
 * to the list and their running-summary amounts are added to the totals. Each subscription in the
 * final list then adds promotion amounts, add-on fees, minimum fee, one-time fee and service
 * catalog amounts. Credits and tax come from calculators for the current month, or from stored
 * invoice line items for other months. The sums fill a UserCostSummary.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{

    /// <summary>
    /// This class is dedicated to generate the PAUG summary based usage and pricing information stored in the database.
    /// This is highly  dependent on database and data structure. Thats why it should not be shared whereever possible.
    /// Note paug tax is calculated at subscription level and not at pricing Profile level any more.
    /// </summary>
    internal class PaugUserCostSummaryGenerator
    {

        //Used in case of PaugUser View. Check carefully before changing any code.
        public static UserCostSummary GetCostSummary(string userId, DateTime month, List<SubscriptionData> usersSubscriptions, BillingDbContext db, List<string> subscriptionIds)
        {
            // Filtering applies only when a non-empty list of subscription ids is passed. A null
            // or empty list keeps the subscriptions exactly as given.
            bool isFiltered = subscriptionIds != null && subscriptionIds.Count > 0;


            //Calculate for all the subscription including deleted
            //One more dependency that all subscriptions of same admin will have same profileId 
            //First subscription could be of deleted subscription which doesnt exist in pricing profile table
            var currencysymbol = db.GetPricingProfileById(usersSubscriptions.FirstOrDefault().PricingProfileId.Value).ISOCurrencySymbol;

            // The currency symbol binds to @p0, the user id to @p1 and the month to @p2 in
            // USER_COST_SUMMARY_QUERY. The result has one row per subscription, holding its summed
            // costs for that month.
            var usersSubscriptionSummary = db.Database.SqlQuery<UserCostSummaryRecord>(USER_COST_SUMMARY_QUERY, currencysymbol, userId, month).ToList();

            // DefaultIfEmpty makes each of these three sums zero when the query returns no rows.
            decimal totalCost = usersSubscriptionSummary.Select(x => x.TotalCost).DefaultIfEmpty().Sum();
            decimal allSubsTotalBillableCost = usersSubscriptionSummary.Select(x => x.TotalBillableCost).DefaultIfEmpty().Sum();
            decimal allSubsTotalUsageCost = usersSubscriptionSummary.Select(x => x.TotalUsageCost).DefaultIfEmpty().Sum();

            var usersPricingProfileIds = usersSubscriptionSummary.Select(x => x.PricingProfileId).ToList();

            //If filter applied filter usersSubscriptions
            List<SubscriptionData> filteredusersSubscriptions = new List<SubscriptionData>();
            if (isFiltered)
            {
                // The filtered list starts with the passed subscriptions whose AdminId is the
                // user. The requested ids are appended in the loop below.
                filteredusersSubscriptions = usersSubscriptions.Where(u => u.AdminId == userId).ToList();
                // Pricing profile ids are taken from the full usersSubscriptions list, before the
                // AdminId filter, and each id is kept once.
                List<int> filteredUserPricingProfile = usersSubscriptions.Select(u => u.PricingProfileId.Value).Distinct().ToList();

                foreach (var subId in subscriptionIds)
                {
                    SubscriptionData filteredSubscription = db.GetSubscriptionWithPricingProfile(subId);
                    // A requested subscription joins the list only if its pricing profile is among
                    // those ids. Its running-summary costs below are added to the totals either
                    // way.
                    if (filteredUserPricingProfile.Contains(filteredSubscription.PricingProfileId.Value))
                    {
                        filteredusersSubscriptions.Add(filteredSubscription);
                    }

                    // Rows match on subscription id and on a StartTime exactly equal to month. So
                    // month must be the stored cycle start value, not any date inside the month.
                    List<BillingMonthlyRunningSummaryData> runningSummaries = db.BillingMonthlyRunningSummaries.Where(bmrs => bmrs.SubscriptionId == subId && bmrs.StartTime == month).ToList();
                    totalCost += runningSummaries.Select(c => c.Cost).Sum();
                    allSubsTotalBillableCost += runningSummaries.Select(c => c.BillableCost).Sum();
                    allSubsTotalUsageCost += runningSummaries.Select(c => c.UsageCost).Sum();
                }

                //Rebind to actual object
                usersSubscriptions = filteredusersSubscriptions;
            }

            // Read once, so every subscription in the loop is judged against the same
            // current-month test.
            var currentTime = DateTime.UtcNow;

            decimal totalMonthlyCredits = 0;
            decimal totalEffectiveMonthlyCredits = 0;
            decimal totalOneTimeFee = 0;
            decimal totalMinimumMonthlyFee = 0;
            decimal totalAdd = 0;
            decimal totalTax = 0;
            decimal totalServiceCatalogFee = 0;
            // Each subscription adds its fees to the user-wide totals. totalCreditPlusBillable
            // holds that one subscription's taxable base: billable cost plus fees, minus effective
            // credits.
            foreach (SubscriptionData sub in usersSubscriptions)
            {
                PricingProfileData pricingProfileData = sub.PricingProfile;

                //Promotioncredits
                SubscriptionPromotionData promotion = db.SubscriptionPromotions.FirstOrDefault(sp => sp.SubscriptionId == sub.SubscriptionId);
                if (promotion != null)
                {
                    // Only the first promotion row found for the subscription is counted.
                    totalMonthlyCredits += promotion.PromotionAmount;
                }

                //PAUGUE-546
                UserCostSummaryRecord currentSubscriptionSummary = usersSubscriptionSummary.FirstOrDefault(s => s.SubscriptionId == sub.SubscriptionId);
                //if below condition adds in additional billableCost hence adding it in currentsub billablecost
                decimal subBillableCost = (currentSubscriptionSummary != null) ? currentSubscriptionSummary.TotalBillableCost : 0;

                decimal effectiveBillableCost, credits;
                effectiveBillableCost = credits = 0;
                // Starts from the query's billable cost, or from zero when the subscription has no
                // row in the query result.
                decimal totalCreditPlusBillable = subBillableCost;

                //IsSoftDeleted Case
                if (subscriptionIds != null && subscriptionIds.Contains(sub.SubscriptionId) && currentSubscriptionSummary == null)
                {
                    // A requested subscription with no query row gets its billable cost straight
                    // from the month's running-summary rows. That way its credits and tax still
                    // see the cost.
                    var totalBillableCost = db.BillingMonthlyRunningSummaries.Where(bmrs => bmrs.SubscriptionId == sub.SubscriptionId && bmrs.StartTime == month).ToList().Select(bc => bc.BillableCost).Sum();
                    subBillableCost += totalBillableCost;
                    totalCreditPlusBillable += totalBillableCost;
                }

                //ADDON
                var addOnsAndFees = SubscriptionAddOnUserCostSummaryGenerator.GetSubscriptionAddOnFixedFee(sub.SubscriptionId, month);
                // Sums the monthly fee of every add-on returned for the subscription and month;
                // with no add-ons this is zero.
                var totalAddOnsFee = addOnsAndFees.Select(i => i.AddOnMonthlyFee).Sum();
                var totalMinFee = db.GetMinimumMonthlyFeeForSubscription(sub.SubscriptionId, month);

                totalAdd += totalAddOnsFee;
                totalCreditPlusBillable += totalAddOnsFee;

                // A minimum fee of zero or less is left out of both the total and the taxable
                // base.
                if (totalMinFee > 0)
                {
                    totalMinimumMonthlyFee += totalMinFee;
                    totalCreditPlusBillable += totalMinFee;
                }
                // The one-time fee counts only when three things hold: the profile fee is
                // positive, the expiry date falls in the requested month, and the subscription is
                // flagged to apply it.
                if (pricingProfileData.OneTimeFee > 0 && sub.OneTimeFeeExpiryDate.IsOfSameMonth(month) && sub.ShouldApplyOneTimeFee)
                {
                    totalOneTimeFee += pricingProfileData.OneTimeFee;
                    totalCreditPlusBillable += pricingProfileData.OneTimeFee;
                }

                // A repository is created for each subscription, sharing the same db context.
                ServiceCatalogTransactionLogRepository scLogRepo = new ServiceCatalogTransactionLogRepository(db);
                var scTransactions = scLogRepo.GetServiceCatalogTransactionsForSubscription(sub.SubscriptionId, month);
                if(!scTransactions.IsNullOrEmpty())
                {
                    var totalServiceCatalogAmount = scTransactions.Sum(s => s.BillableAmount);
                    totalServiceCatalogFee += totalServiceCatalogAmount;
                    totalCreditPlusBillable += totalServiceCatalogAmount;
                }
                // For the current calendar month in UTC, credits and tax are computed live. For
                // any other month they are read back from the stored invoice line items.
                if (currentTime.IsOfSameMonth(month))
                {
                    //Calculate current monthCredits
                    effectiveBillableCost = PromotionalCreditsCalculator.GetEffectiveCostCreditsForMonth(month, sub, subBillableCost, pricingProfileData, db);
                    //Calculate exclusive credits
                    decimal exclusiveCreditsForSubscription = ExclusiveCreditsCalculator.GetEffectiveExclusiveCreditsForSubscription(month, sub, subBillableCost, effectiveBillableCost, db);
                    totalMonthlyCredits += exclusiveCreditsForSubscription;
                    // Exclusive credits add to both the displayed monthly credits and the
                    // effective credits that reduce the taxable base.
                    effectiveBillableCost += exclusiveCreditsForSubscription;

                    // Example: billable 100, add-ons 20, no other fees and effective credits 30
                    // leave 90 for ComputeTax.
                    totalCreditPlusBillable -= effectiveBillableCost;

                    TaxRateInfo taxDetails = TaxRateInfo.ComputeTax(db, totalCreditPlusBillable, pricingProfileData.IsStandardTaxRateApplicable);
                    totalTax += taxDetails.TaxAmount;
                }
                else
                {
                    BillingInvoicesRepository repoBillingInvoices = new BillingInvoicesRepository(db);
                    // Credit line items are stored as negative amounts, so multiplying by -1 makes
                    // them positive credits. The tax line below is added as stored.
                    effectiveBillableCost = repoBillingInvoices.GetAmountFromInvoiceLineItem(sub.SubscriptionId, month, "PromotionCreditsDisplayName") * -1;
                    effectiveBillableCost += repoBillingInvoices.GetAmountFromInvoiceLineItem(sub.SubscriptionId, month, "ExclusiveCreditsDisplayName") * -1;
                    totalTax += repoBillingInvoices.GetAmountFromInvoiceLineItem(sub.SubscriptionId, month, "StandardTaxDisplayName");
                }

                // Sums the effective credits of every subscription, whether they were computed
                // live or read from the invoice.
                totalEffectiveMonthlyCredits += effectiveBillableCost;
            }

            // TotalCost, TotalBillableCost and TotalUsageCost come from the query and the
            // requested subscriptions, not from the per-subscription loop. Service catalog amounts
            // only feed the tax base and are not set on the summary.
            UserCostSummary userSummary = new UserCostSummary()
                                              {
                                                  Month = month,
                                                  TotalCost = totalCost,
                                                  TotalTaxAmount = totalTax,
                                                  TotalAddOnAmount = totalAdd,
                                                  TotalMinimumMonthlyFee = totalMinimumMonthlyFee,
                                                  TotalOneTimeFee = totalOneTimeFee,
                                                  TotalBillableCost = allSubsTotalBillableCost,
                                                  TotalUsageCost = allSubsTotalUsageCost,
                                                  MonthlyPlanCreditsSum = totalMonthlyCredits,
                                                  EffectiveMonthlyPlanCreditsSum = totalEffectiveMonthlyCredits
                                              };
            return userSummary;
        }

        /// <summary>
        /// Returns the value stored under key p, or zero when the dictionary has no such key.
        /// </summary>
        private static decimal GetMonthlyCredit(int p, Dictionary<int, decimal> monthlyCreditsDict)
        {
            int applicableRateLimitId = p;

            return monthlyCreditsDict.ContainsKey(applicableRateLimitId) ? monthlyCreditsDict[applicableRateLimitId] : decimal.Zero;
        }


        private static readonly string USER_COST_SUMMARY_QUERY = @"
            SELECT 
                s.SubscriptionId SubscriptionId,
                s.PricingProfileId PricingProfileId,
                SUM(bmrs.Cost) TotalCost,
                SUM(bmrs.BillableCost) TotalBillableCost,
                SUM(bmrs.UsageCost) TotalUsageCost
              FROM [dbo].[BillingMonthlyRunningSummary] bmrs
              INNER JOIN [dbo].[Subscriptions] s ON bmrs.SubscriptionId=s.SubscriptionId
              WHERE
              s.PricingProfileId in (select Id FROM [dbo].[PricingProfiles] WHERE ISOCurrencySymbol LIKE @p0)
              and s.AdminId=@p1
              and bmrs.StartTime=@p2
              GROUP BY s.SubscriptionId, s.PricingProfileId
            ";
    }

    /// <summary>
    /// Row shape for USER_COST_SUMMARY_QUERY. SqlQuery maps the column aliases onto these
    /// properties by name.
    /// </summary>
    internal class UserCostSummaryRecord
    {
        public string SubscriptionId { get; set; }
        public int PricingProfileId { get; set; }
        public decimal TotalCost { get; set; }
        public decimal TotalBillableCost { get; set; }
        public decimal TotalUsageCost { get; set; }
    }
}
