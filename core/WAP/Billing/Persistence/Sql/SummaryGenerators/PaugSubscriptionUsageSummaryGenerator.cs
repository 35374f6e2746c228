/*
 * Builds the pay-as-you-go figures of a billing summary for one subscription and one billing
 * month. The data comes from the monthly running summary rows, flat fees, service catalog
 * transactions, offer credits and tax. SetPaugFields opens a database context, or uses the
 * caller's when isSimulationSource is true, and hands it to SetFields. SetFields sums usage, adds
 * fees, subtracts credits, computes tax and month-end estimates, and writes everything onto the
 * summary. Credits and tax are computed live only when the billing month is the current UTC month;
 * for earlier months they are read back from invoice line items.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{
    /// <summary>
    /// Stateless helper with static methods only; every result is written onto the passed
    /// BillingSubscriptionUsageSummary or returned.
    /// </summary>
    class PaugSubscriptionUsageSummaryGenerator
    {
        #region public methods


        /// <summary>
        /// Sets details for Pay as you go subscription type [Free trial or Paid]
        /// </summary>
        /// <param name="summary"></param>
        /// <param name="subscription"></param>
        /// <param name="pricingProfileData"></param>
        /// <param name="month">billing month</param>
        public static void SetPaugFields(
            BillingSubscriptionUsageSummary summary,
            ISubscriptionData subscription,
            IPricingProfileData pricingProfileData,
            DateTime month,
            bool isForTenant,
            bool isSimulationSource = false,
            BillingDbContext dbContext = null)
        {
            // The current UTC time decides, through IsOfSameMonth, whether credits and tax are
            // computed live or read from past invoices.
            DateTime currentMonth = DateTime.UtcNow;
            // These accumulators start at zero and are passed by ref into SetFields, but
            // SetPaugFields does not read them afterwards.
            decimal totalFlatFee = 0; //flat fee + flat fee from add on
            decimal totalUsageCost = 0; //usage cost for a give billing month
            decimal actualUsageCost = 0;
            decimal billableCostAfterMrpOffer = 0;

            bool isSubscriptionValid = false;

            // In simulation mode the caller's dbContext is used as is. It defaults to null, so
            // simulation callers must supply one or the first query will throw.
            if (isSimulationSource)
            {
                SetFields(summary, subscription, pricingProfileData, month, isForTenant, currentMonth,
                    ref  totalFlatFee, ref totalUsageCost, ref actualUsageCost, ref billableCostAfterMrpOffer,
                    ref isSubscriptionValid, dbContext, isSimulationSource);

                return;
            }


            // Outside simulation a fresh context is created and disposed once SetFields returns.
            // SetFields gets the default isSimulationSource of false, so its helpers also open
            // their own contexts.
            using (var db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
            {
                SetFields(summary, subscription, pricingProfileData, month, isForTenant, currentMonth,
                    ref  totalFlatFee, ref totalUsageCost, ref actualUsageCost, ref billableCostAfterMrpOffer,
                    ref isSubscriptionValid, db);
            }
        }

        private static void SetFields(BillingSubscriptionUsageSummary summary, ISubscriptionData subscription,
            IPricingProfileData pricingProfileData, DateTime month, bool isForTenant,
            DateTime currentMonth, ref decimal totalFlatFee, ref decimal totalUsageCost,
            ref decimal actualUsageCost, ref decimal billableCostAfterMrpOffer, ref bool isSubscriptionValid,
            BillingDbContext db,
            bool isSimulationSource = false)
        {
            // Rows match only when StartTime equals month exactly, so month must carry the same
            // time component as the stored start times.
            var summaryRecords = db.BillingMonthlyRunningSummaries.Where(s => s.StartTime == month
                && s.SubscriptionId == subscription.SubscriptionId).ToList();

            if (summaryRecords.Count > 0)
            {
                //cost data is pesent only in current month running summary while usagecost is present in subsequent invoices as well(in memory summary)
                totalUsageCost = summaryRecords.Sum(r => r.Cost); //actual usage cost minus the service catalogue
                actualUsageCost = summaryRecords.Sum(r => r.UsageCost); //actual usage cost
                billableCostAfterMrpOffer = summaryRecords.Sum(r => r.BillableCost);

                //we will declare this subscription as valid if there is some usage cost or usage history in previous months
                isSubscriptionValid = true;
            }

            // Credits are computed from the usage sums only, before any flat fee is added, so fees
            // are never offset by credits here.
            decimal totalIncludedOfferCredits = GetIncludedOfferCredits(subscription, pricingProfileData, month, billableCostAfterMrpOffer,
                totalUsageCost, currentMonth, isSimulationSource, db);
            
            totalFlatFee += summary.AddOnMonthlyFee;

            // A minimum monthly fee of zero or less is ignored and leaves
            // ProratedMinimumMonthlyFee at whatever value it already held.
            decimal prorated = db.GetMinimumMonthlyFeeForSubscription(subscription.SubscriptionId, month);
            if (prorated > 0)
            {
                summary.ProratedMinimumMonthlyFee = prorated;
                totalFlatFee += prorated;
            }

            DateTime expiry = subscription.OneTimeFeeExpiryDate;
            // The one-time fee is charged only in the month of the expiry date, and only when the
            // subscription says it applies.
            if (subscription.ShouldApplyOneTimeFee && expiry.IsOfSameMonth(month))
            {
                decimal OneTimeFee = pricingProfileData.OneTimeFee;
                summary.OneTimeFee = OneTimeFee;
                totalFlatFee += OneTimeFee;
            }

            // Add service catalog transaction amount.
            var scTransactionLogRepo = new ServiceCatalogTransactionLogRepository(db);
            // Service catalog purchases for the month are added to the flat fee, not to the usage
            // cost, so they are not covered by offer credits.
            var subscriptionTransactions = scTransactionLogRepo.GetServiceCatalogTransactionsForSubscription(subscription.SubscriptionId, month);
            if (!subscriptionTransactions.IsNullOrEmpty())
            {
                decimal serviceCatalogAmount = subscriptionTransactions.Sum(s => s.BillableAmount);
                summary.ServiceCatalogAmount = serviceCatalogAmount;
                totalFlatFee += serviceCatalogAmount;
            }

            //Total cost amount is total usage plus the total flat fee; the billable amount also subtracts the offer credits
            decimal totalCostAmount = totalFlatFee + totalUsageCost;
            // For example, flat fees of 10 plus usage of 100 with credits of 30 give a total cost
            // of 110 and a billable amount of 80.
            decimal totalBillableAmount = totalCostAmount - totalIncludedOfferCredits;
            // With no running summary rows the last usage date stays DateTime.MinValue.
            DateTime lastUsageEventDate = DateTime.MinValue;
            if (summaryRecords.Count > 0)
            {
                lastUsageEventDate = summaryRecords.Max(r => r.EndTime);
            }

            // The billing cycle's month length is the default; the tenant path switches to the
            // billing month's length and is the only path that builds per-resource summaries.
            int daysInMonth = summary.BillingCycleStartTime.GetDaysInMonth();
            List<BillingResourceSummary> resourcesSummaries = null;
            if (isForTenant)
            {
                daysInMonth = month.GetDaysInMonth();
                resourcesSummaries = GetResourcesSummaries(subscription, summaryRecords, pricingProfileData, daysInMonth, isSimulationSource, db);
            }

            // HasUsageHistory is only ever set to false here, when there are no usage rows and no
            // positive fee of any kind; otherwise it keeps its prior value.
            if (summaryRecords.Count == 0
                && summary.AddOnMonthlyFee <= 0
                && summary.ProratedMinimumMonthlyFee <= 0
                && summary.OneTimeFee <= 0
                && summary.ServiceCatalogAmount <= 0)
            {
                //if there are no metered resources summary records and no flat fees then this is not a valid subscription
                //this means the subscription does not have usage history in this month or previous months.
                //so this is the only subscription filtering mechanism that we currently support.
                summary.HasUsageHistory = false;
            }

            // Tax is computed on the billable amount, after credits, using the summary's
            // standard-rate flag.
            var taxDetails = TaxRateInfo.ComputeTax(db, totalBillableAmount, summary.IsStandardTaxRateApplicable);
            decimal taxRate = taxDetails.TaxRate;
            // The rate always comes from the live computation, but the amount is replaced by the
            // invoiced tax for past months.
            decimal taxAmount = GetTaxAmount(subscription, month, currentMonth, taxDetails, isSimulationSource, db);

            summary.IsSubscriptionValidForCurrentMonth = isSubscriptionValid;
            summary.LastKnownUsageEventDate = lastUsageEventDate;
            summary.Resources = resourcesSummaries;
            summary.TotalIncludedOfferCredits = totalIncludedOfferCredits;
            summary.UsageCost = actualUsageCost;
            summary.BillableCost = billableCostAfterMrpOffer;
            summary.TotalCost = totalCostAmount;
            summary.TaxAmount = taxAmount;
            summary.StandardTaxRate = taxRate;

            // totalDays is the number of days already elapsed and must be non-zero for the decimal
            // divisions below. For example, 30 days with 20 remaining gives 10; BillableCost 50
            // projects to 150, minus credits of 20 plus flat fees of 10, for an estimate of 140.
            int totalDays = daysInMonth - summary.DaysRemainingInBillingCycle;
            var estBillableCost = (summary.BillableCost / totalDays) * daysInMonth - summary.TotalIncludedOfferCredits + totalFlatFee;
            // Credits larger than the projection would make the estimate negative, so it is
            // clamped to zero.
            summary.EstimatedBillableCost = Math.Max(estBillableCost, 0);
            // Usage of 60 over those 10 days gives 6 a day, which projects to 180 and then 190
            // after flat fees of 10.
            var averageDailyUsage = totalUsageCost / totalDays;
            summary.EstimatedUsageCost = (averageDailyUsage * daysInMonth) + totalFlatFee;
        }

        private static decimal GetIncludedOfferCredits(ISubscriptionData subscription, IPricingProfileData pricingProfileData, DateTime month, decimal billableCostAfterMrpOffer,
            decimal totalCost, DateTime currentMonth, bool isSimulationSource = false, BillingDbContext dbContext = null)
        {
            decimal totalIncludedOfferCredits;

            // The difference between raw cost and billable cost counts as unit credits already
            // applied. For example, a cost of 100 with a billable cost of 80 yields 20.
            decimal unitCreditsApplicable = totalCost - billableCostAfterMrpOffer;

            if (isSimulationSource)
            {
                return GetNetCredits(subscription, pricingProfileData, month, billableCostAfterMrpOffer, currentMonth, out totalIncludedOfferCredits, unitCreditsApplicable, dbContext);
            }


            // Outside simulation this opens its own context even though the caller already holds
            // one.
            using (var db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
            {
                return GetNetCredits(subscription, pricingProfileData, month, billableCostAfterMrpOffer, currentMonth, out totalIncludedOfferCredits, unitCreditsApplicable, db);
            }
        }

        private static decimal GetNetCredits(ISubscriptionData subscription, IPricingProfileData pricingProfileData, DateTime month, decimal billableCostAfterMrpOffer, DateTime currentMonth, out decimal totalIncludedOfferCredits, decimal mrpUnitCreditsApplicable, BillingDbContext db)
        {
            // Only the current month is recalculated. Exclusive credits are computed after
            // promotional credits and receive the promotional amount, so this order must be kept.
            if (month.IsOfSameMonth(currentMonth))
            {
                decimal promoCost = PromotionalCreditsCalculator.GetEffectiveCostCreditsForMonth(month, subscription, billableCostAfterMrpOffer, pricingProfileData, db);
                decimal exclusiveCost = ExclusiveCreditsCalculator.GetEffectiveExclusiveCreditsForSubscription(month, new SubscriptionData(subscription), billableCostAfterMrpOffer, promoCost, db);
                totalIncludedOfferCredits = promoCost + exclusiveCost;
            }
            else //get the already computed value from invoice line items
            {
                string subscriptionId = subscription.SubscriptionId;
                var invoiceRepo = new BillingInvoicesRepository(db);
                // Past months use the amounts already stored on invoice line items under these
                // display-name keys.
                decimal promoAmount = invoiceRepo.GetAmountFromInvoiceLineItem(subscriptionId, month, "PromotionCreditsDisplayName");

                // Invoice credit lines are negated, so a stored line of -15 adds 15 of credit.
                totalIncludedOfferCredits = promoAmount * -1;

                totalIncludedOfferCredits += invoiceRepo.GetAmountFromInvoiceLineItem(subscriptionId, month, "ExclusiveCreditsDisplayName") * -1;
            }

            // The out value holds promotional and exclusive credits only, while the return value
            // also adds the unit credits. For example, 15 + 5 + 20 returns 40.
            return totalIncludedOfferCredits + mrpUnitCreditsApplicable;
        }

        private static decimal GetTaxAmount(ISubscriptionData subscription, DateTime month, DateTime currentMonth, TaxRateInfo taxDetails, bool isSimulationSource = false, BillingDbContext dbContext = null)
        {
            decimal taxAmount;
            if (isSimulationSource)
            {
                return GetTax(subscription, month, currentMonth, taxDetails, out taxAmount, dbContext);
            }

            using (var db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
            {
                return GetTax(subscription, month, currentMonth, taxDetails, out taxAmount, db);
            }
        }

        private static decimal GetTax(ISubscriptionData subscription, DateTime month, DateTime currentMonth, TaxRateInfo taxDetails, out decimal taxAmount, BillingDbContext db)
        {
            // The current month takes the freshly computed tax; earlier months take the invoiced
            // tax line.
            if (month.IsOfSameMonth(currentMonth))
            {
                taxAmount = taxDetails.TaxAmount;
            }
            else //get the already computed value from invoice line items
            {
                string subscriptionId = subscription.SubscriptionId;
                var invoiceRepo = new BillingInvoicesRepository(db);
                taxAmount = invoiceRepo.GetAmountFromInvoiceLineItem(subscriptionId, month, "StandardTaxDisplayName");
            }

            return taxAmount;
        }

        internal static List<BillingResourceSummary> GetResourcesSummaries(ISubscriptionData subscription, IList<BillingMonthlyRunningSummaryData> monthlyRunningSummaryRecords, IPricingProfileData planPricing, int daysInMonth, bool isSimulationSource = false, BillingDbContext dbContext = null)
        {
            List<BillingResourceSummary> resources = new List<BillingResourceSummary>();

            // Sorting by display name fixes the order of the returned list; skipped rows do not
            // disturb that order.
            List<BillingMonthlyRunningSummaryData> monthlySummaryRecordsOrdered = monthlyRunningSummaryRecords.OrderBy(m => m.MeteredResourceDisplayName).ToList();

            if (isSimulationSource)
            {
                return GetSummaries(planPricing, daysInMonth, resources, monthlySummaryRecordsOrdered, dbContext);
            }

            using (var db = new BillingDbContext(DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()))
            {
                return GetSummaries(planPricing, daysInMonth, resources, monthlySummaryRecordsOrdered, db);
            }
        }

        private static List<BillingResourceSummary> GetSummaries(IPricingProfileData planPricing, int daysInMonth, List<BillingResourceSummary> resources, List<BillingMonthlyRunningSummaryData> monthlySummaryRecordsOrdered, BillingDbContext db)
        {
            foreach (var summaryRecord in monthlySummaryRecordsOrdered)
            {
                // Rows whose pricing id has no match are logged and left out, so the result can
                // have fewer entries than the input.
                var mrPricing = db.MeteredResourcePricing.FirstOrDefault(p => p.Id == summaryRecord.MeteredResourcePricingDataId);
                if (mrPricing == null)
                {
                    string message = string.Format("PaugSubscriptionUsageSummaryGenerator.GetResourcesSummaries: Pricing Profile '{0}' or it's hierarchy does not currently contian Metered Resource with Id: {1}", planPricing.ProfileName, summaryRecord.MeteredResourcePricingDataId);
                    Log.WriteError("PaugSubscriptionUsageSummaryGenerator", message);
                    continue;
                }

                var resourceSummary = new BillingResourceSummary()
                {
                    Cost = summaryRecord.BillableCost,
                    CurrencySymbol = planPricing.CurrencySymbol,
                    UnitDisplayName = mrPricing.UnitDisplayName,
                    MeteredResourceDisplayName = mrPricing.MeteredResourceDisplayName,
                    MeteredResourceName = summaryRecord.MeteredResourceName,
                    MeteredResourcePricingDataId = summaryRecord.MeteredResourcePricingDataId,
                    Units = summaryRecord.Units
                };

                // The pricing value is scaled by 24 and by the number of days in the month. For
                // example, 2 in a 30-day month gives 1440, which then seeds the computed fields.
                double monthlyUnitCredits = mrPricing.MonthlyUnitCredits * 24 * daysInMonth;
                resourceSummary.InitComputedFields(monthlyUnitCredits);
                resources.Add(resourceSummary);
            }

            return resources;
        }

        #endregion
    }
}
