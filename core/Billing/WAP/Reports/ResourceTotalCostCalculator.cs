/*
 * Reports billed cost for a resource over a date range as text grouped by currency symbol, and
 * builds per-resource monthly cost rows for one ISO currency. Both methods query the
 * BillingDbContext passed in at construction. The class keeps that context but does not dispose
 * it. The text report sums daily billing records for the subscriptions priced in each currency.
 * The per-resource report gathers daily summaries for every subscription priced in the chosen
 * currency and folds them into one row per group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql;


namespace SelbeLix.Billing.WAP.Reports
{
    class ResourceTotalCostCalculator
    {
        /// <summary>
        /// Owned by the caller; each method issues several queries against it per call.
        /// </summary>
        private readonly BillingDbContext db;

        public ResourceTotalCostCalculator(BillingDbContext db)
        {
            this.db = db;
        }

        /// <summary>
        /// Each entry is the currency symbol, a space, then the total, and entries are joined with
        /// ", ". For example, currency A with a nonzero total and currency B with zero give only
        /// the A entry; if no currency has a nonzero total the result is an empty string.
        /// </summary>
        public string GetTotalCostOfResource(string resource, DateTime start, DateTime end)
        {
            List<string> tempvName = new List<string>();
            // One pass per distinct currency symbol among pricing profiles; subscriptions are tied
            // to the symbol through their pricing profile.
            foreach (var cs in db.PricingProfiles.Select(s => s.CurrencySymbol).Distinct().ToList())
            {
                decimal cost = new decimal();
                var subIds = db.Subscriptions.Include("PricingProfile").Where(s => s.PricingProfile.CurrencySymbol == cs).Select(s => s.SubscriptionId).ToList();

                // TotalAllottedSpace is matched by MeteredResourceName and also counts
                // DatabaseCount records; any other value is matched against ServiceType. Only
                // records lying wholly inside start..end count, so a record straddling either
                // bound is left out.
                if (resource == "TotalAllottedSpace")
                {
                    // ToList pulls the costs into memory before Sum, so a currency with no
                    // matching records sums to zero.
                    cost = db.BillingDailyRecords.Where(s => subIds.Contains(s.SubscriptionId) && (s.MeteredResourceName == resource || s.MeteredResourceName == "DatabaseCount") && s.StartTime >= start && s.EndTime <= end)
                    .Select(s => s.BillableCost).ToList().Sum();
                }
                else
                {
                    cost = db.BillingDailyRecords.Where(s => subIds.Contains(s.SubscriptionId) && s.ServiceType == resource && s.StartTime >= start && s.EndTime <= end)
                         .Select(s => s.BillableCost).ToList().Sum();
                }
                // A currency whose total is exactly zero is left out of the text.
                if (cost != decimal.Zero)
                {
                    // The amount is rounded to two places via RoundDecimal and formatted with the
                    // invariant culture, so the decimal separator does not depend on the server
                    // locale.
                    tempvName.Add(string.Format("{0} {1}", cs, cost.RoundDecimal(2).ToString(CultureInfo.InvariantCulture)));
                }
            }

            return string.Join(", ", tempvName.ToArray());
        }

        public List<ResourceCostOut> GetTotalCostPerResource(string isoCurrencySymbol, bool isFilterByServiceType = false, DateTime? month = null)
        {
            var output = new List<ResourceCostOut>();
            var resourceDailySummary = new List<BillingResourceDailySummary>();
            var usersResourceSummary = new Dictionary<string, List<BillingResourceDailySummary>>();
            // The window defaults to the month containing the current UTC time; a given month
            // picks its own window instead. The end is the end of the day returned by
            // GetDateTimeForLastDayInThisMonth.
            var monthlyStartTime = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.UtcNow);
            if (month != null)
            {
                monthlyStartTime = DateTimeExtensions.GetDateTimeAtThisMonth(month.Value);
            }
            var monthlyEndTime = DateTimeExtensions.GetDateTimeAtEndOfDay(monthlyStartTime.GetDateTimeForLastDayInThisMonth());
            var pricingProfileIds = db.GetPricingProfileIds(p => p.ISOCurrencySymbol == isoCurrencySymbol);
            // Only subscriptions whose pricing profile carries the requested ISO currency symbol
            // are read, with one daily-summary query per subscription.
            var subscriptionsToProcess = db.GetSubscriptions(s => pricingProfileIds.Contains(s.PricingProfileId.Value)).Select(s => s.SubscriptionId).ToList();
            foreach (var subscriptionId in subscriptionsToProcess)
            {
                var subscriptionResourceDailySummaries = db.GetBillingResourceDailySummary(subscriptionId, monthlyStartTime, monthlyEndTime);
                resourceDailySummary.AddRange(subscriptionResourceDailySummaries);
            }
            // The grouping key is ServiceType when filtering by service type, otherwise the
            // metered resource's display name; each key yields one output row.
            if (isFilterByServiceType)
            {
                usersResourceSummary = resourceDailySummary.GroupBy(r => r.ServiceType, r => r).ToDictionary(x => x.Key, y => y.ToList());
            }
            else
            {
                usersResourceSummary = resourceDailySummary.GroupBy(r => r.MeteredResourceDisplayName, r => r).ToDictionary(x => x.Key, y => y.ToList());
            }

            foreach (var resourceSummary in usersResourceSummary.Values)
            {
                if (resourceSummary.Count > 0)
                {
                    var rsummary = resourceSummary.First();
                    // Descriptive fields come from the group's first summary, so if summaries in a
                    // group differ in these fields, only the first one's values appear.
                    var reportSummary = new ResourceCostOut
                    {
                        MeteredResourceDisplayName = rsummary.MeteredResourceDisplayName,
                        MeteredResourceName = rsummary.MeteredResourceName,
                        ProviderName = rsummary.ProviderName,
                        ServiceType = rsummary.ServiceType,
                        CurrencySymbol = rsummary.CurrencySymbol,
                        ISOCurrencySymbol = rsummary.ISOCurrencySymbol
                    };
                    // Costs are summed, then rounded to four places via RoundDecimal; unit counts
                    // are summed without rounding.
                    reportSummary.Cost = resourceSummary.Sum(x => x.Cost).RoundDecimal(4);
                    reportSummary.BillableCost = resourceSummary.Sum(x => x.BillableCost).RoundDecimal(4);
                    reportSummary.Units = resourceSummary.Sum(x => x.Units);
                    reportSummary.BillableUnits = resourceSummary.Sum(x => x.BillableUnits);
                    output.Add(reportSummary);
                }
            }
            return output;
        }
    }
}
