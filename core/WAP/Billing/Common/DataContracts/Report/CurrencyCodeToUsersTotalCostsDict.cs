using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.Report
{
    //currencyCode => (userId => totalCost)
    public class CurrencyCodeToUsersTotalCostsDict : Dictionary<string, UserToCostDict>
    {
        //CostPerCurrency is a dictionary of <currencyCode, cost> pairs for cost of only one user
        public void AddOrUpdateFromCostOfAnUser(string userId, CostPerCurrency costPerCurrencyIn)
        {
            // Each currency of the user's cost goes into its own bucket, so totals are never mixed
            // across currencies.
            foreach (var key in costPerCurrencyIn.Keys)
            {
                var currencyCode = key;
                var costValue = costPerCurrencyIn[key];

                // Creates the currency bucket on first use so the indexer below cannot throw.
                if (!ContainsKey(currencyCode))
                {
                    Add(currencyCode, new UserToCostDict());
                }
                // Adds rather than replaces: calling twice for the same user with 5 USD each
                // leaves 10 USD.
                this[currencyCode].AddCostToUser(userId, costValue);
            }
        }
    }

    public class UserToCostDict : Dictionary<string, decimal>
    {
        public void AddCostToUser(string userId, decimal cost)
        {
            // Starts a new user at zero so the addition below works on the first call.
            if (!ContainsKey(userId))
            {
                Add(userId, 0.0M);
            }
            this[userId] += cost;
        }
    }

    // Time Interval, i.e. 1, 2, .. per week in a year
    // USD, EUR, ...
    //TotalCostDict for multiple users, i.e. top tenants by total cost per week
    public class WeekToUsersTotalCostDict : Dictionary<string, UserToTotalCostDict> { }

    //TotalCostDict for a single user, i.e. total costs per week for a user
    public class UserToTotalCostDict : Dictionary<string, CostPerCurrency> //userId => totalCost
    {
        /// <summary>
        /// Period is a plain property and is not part of the dictionary contents.
        /// </summary>
        public TimeInterval Period { get; set; }
    }
}
