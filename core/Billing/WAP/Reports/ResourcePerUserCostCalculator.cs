/*
 * For one user's subscriptions, totals the billable cost of a resource over a time window, with a
 * separate total for each currency. It first reads the distinct currency symbols from the pricing
 * profiles. For each symbol, it keeps the user's subscriptions whose pricing profile uses that
 * symbol and sums their daily billing records. The subscription list and database context given to
 * the constructor are shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.Billing.WAP.Reports
{
    class ResourcePerUserCostCalculator
    {
        private readonly string userId;
        private readonly List<string> subIdsOfUser;
        private readonly BillingDbContext db;

        public ResourcePerUserCostCalculator(string userId, List<string> subIdsOfUser, BillingDbContext db)
        {
            this.userId = userId;
            this.subIdsOfUser = subIdsOfUser;
            this.db = db;
        }

        public CostPerCurrency GetCostPerCurrencyForResourceOfAnUser(string resource, DateTime start, DateTime end)
        {
            var costs = new CostPerCurrency();

            List<string> currencySymbols = (from s in db.PricingProfiles where s.CurrencySymbol != null select s.CurrencySymbol).Distinct().ToList(); ;
            foreach (string currencySymbol in currencySymbols)
            {         
                // Narrows the user's subscriptions to those priced in this currency. If none
                // match, the sum below is 0, so every known currency still gets an entry.
                var subIds = (from s in db.Subscriptions.Include("PricingProfile")
                              where (s.PricingProfile.CurrencySymbol == currencySymbol)
                              && subIdsOfUser.Contains(s.SubscriptionId)
                              select s.SubscriptionId).ToList();

                decimal resourceCostForSubs;
                // "TotalAllottedSpace" is matched on metered resource name and also pulls in
                // "DatabaseCount" records. Any other resource is matched on ServiceType instead.
                if (resource == "TotalAllottedSpace")
                {
                    // Records must lie wholly inside start..end. Materializing before Sum adds the
                    // values in memory, so an empty set gives 0.
                    resourceCostForSubs = (from s in db.BillingDailyRecords
                        where subIds.Contains(s.SubscriptionId) &&
                              (s.MeteredResourceName == resource || s.MeteredResourceName == "DatabaseCount") &&
                              s.StartTime >= start && s.EndTime <= end
                        select s.BillableCost).ToList().Sum();
                }
                else
                {
                    resourceCostForSubs = (from s in db.BillingDailyRecords
                        where subIds.Contains(s.SubscriptionId) && s.ServiceType == resource && s.StartTime >= start &&
                              s.EndTime <= end
                        select s.BillableCost).ToList().Sum();
                }

                if (!costs.ContainsKey(currencySymbol))
                {
                    // round to 2 decimal places because the list may contain values that are off by 0.00001 etc due to calculation precision
                    costs.Add(currencySymbol, resourceCostForSubs.RoundDecimal(2));
                }
            }

            return costs;
        }
    }
}
