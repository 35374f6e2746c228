/*
 * Usage statistics across users: users, resources with totals per currency, weekly user totals and
 * currency symbols. UpdateTopUsersDict ranks users by total cost for each symbol in
 * CurrencySymbols. The constructor creates every collection, so callers can add to them without
 * null checks.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.DataContracts.Report;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class UserDetails
    {
        public string Name { get; set; }
    }

    public class UserResourcesStatistics
    {
        public List<UserDetails> Users { get; set; }

        public List<ResourceDetails> Resources { get; set; }

        public WeekToUsersTotalCostDict UserTotalCost { get; set; }

        public List<string> CurrencySymbols { get; set; }

        public Dictionary<string, string> ISOCurrencySymbols { get; set; }

        /// <summary>
        /// Key - currency symbols corresponding to each user total cost
        /// Value - List of Key Value pair of UserName and UserTotalCost
        /// </summary>
        public Dictionary<string, List<KeyValuePair<string, decimal>>> TopUsersDict { get; set; }
        
        public UserResourcesStatistics()
        {
            this.Users = new List<UserDetails>();
            this.Resources = new List<ResourceDetails>();
            this.UserTotalCost = new WeekToUsersTotalCostDict();
            this.CurrencySymbols = new List<string>();
            this.ISOCurrencySymbols = new Dictionary<string, string>();
            this.TopUsersDict = new Dictionary<string, List<KeyValuePair<string, decimal>>>();
        }

        /// <summary>
        /// Updates TopUsersDict
        /// </summary>
        /// <param name="currencyToUserTotalCostDict">Key - currency symbol and Value - users' total costs</param>
        public void UpdateTopUsersDict(CurrencyCodeToUsersTotalCostsDict currencyToUserTotalCostDict)
        {
            // Only symbols listed in CurrencySymbols are ranked. Symbols found only in the input
            // are ignored, and a null input throws once the list is not empty.
            foreach (var symbol in this.CurrencySymbols)
            {
                var userTotalCostList = new List<KeyValuePair<string, decimal>>();
                if (currencyToUserTotalCostDict.ContainsKey(symbol))
                {
                    // Sorted by cost from highest to lowest: A:5 and B:9 become B:9 then A:5. Ties
                    // keep their input order.
                    userTotalCostList = currencyToUserTotalCostDict[symbol].OrderByDescending(x => x.Value).ToList();
                    // An existing entry is never replaced, so calling this again does not refresh
                    // rankings already stored.
                    if(!this.TopUsersDict.ContainsKey(symbol))
                    {
                        this.TopUsersDict.Add(symbol, userTotalCostList);
                    }
                }
            }
        }
	}
}
