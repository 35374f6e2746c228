/*
 * Merges a per-currency cost into a user's resource row inside a UserResourcesStatistics, matching
 * rows on user id and resource name. When a matching row exists, its costs are summed currency by
 * currency over the supplied symbol list, and its count is left unchanged. Otherwise a new row is
 * appended that carries the incoming count and cost object as given.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.Billing.WAP.Reports
{
    class ResourceDetailsUpdater
    {
        /// <summary>
        /// Creates a new resource row or adds the cost to the existing one
        /// </summary>
        public static void CreateOrUpdateResourceCost(UserResourcesStatistics stats, string user,
            int count, string resource, CostPerCurrency totalCostToBeAdded, List<string> currencySymbols)
        {
            // Only the first row matching both user and resource name is updated; any later
            // duplicates are left untouched.
            var existingResource = stats.Resources.FirstOrDefault(
                r =>
                    r.UserId == user &&
                    r.Name == resource);
            if (existingResource != null)
            {
                // Only the costs are merged here; TotalCount of the existing row keeps its old
                // value, and the count argument is ignored.
                AddOrUpdateTotalCostForCurrencySymbols(currencySymbols, totalCostToBeAdded,
                        existingResource.TotalCost);

                return;
            }

            var newResource = new ResourceDetails
                {
                    TotalCount = count,
                    TotalCost = totalCostToBeAdded,
                    Name = resource,
                    UserId = user
                };

            stats.Resources.Add(newResource);
        }

        private static void AddOrUpdateTotalCostForCurrencySymbols(List<string> currencySymbols, CostPerCurrency incoming,
            CostPerCurrency existing)
        {
            // Only symbols in currencySymbols are merged, and a side that lacks a symbol counts as
            // 0. For example, existing {USD:5}, incoming {EUR:3} and symbols [USD, EUR] give
            // {USD:5, EUR:3}. Incoming keys outside the list are dropped.
            foreach (var currencySymbol in currencySymbols)
            {
                decimal incomingTempValue = 0;
                decimal existingTempValue = 0;
                if (incoming.ContainsKey(currencySymbol))
                {
                    incomingTempValue = incoming[currencySymbol];
                }

                if (existing.ContainsKey(currencySymbol))
                {
                    existingTempValue = existing[currencySymbol];
                    existing[currencySymbol] = existingTempValue + incomingTempValue;
                }
                else if (!existing.ContainsKey(currencySymbol))
                {
                    // If the symbol is absent from both sides, this still adds it with a value of
                    // 0.
                    existing.Add(currencySymbol, incomingTempValue);
                }
            }          
        }

    }
}
