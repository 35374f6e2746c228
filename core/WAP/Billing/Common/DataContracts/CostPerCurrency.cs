/*
 * Dictionary from currency code to a running cost total.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class CostPerCurrency : Dictionary<string, decimal>
    {
        /// <summary>
        /// The first call for a code stores the cost, and later calls add to it: "USD" with 5 and
        /// then 3 holds 8. A null code makes ContainsKey throw.
        /// </summary>
        public void AddOrUpdateCost(string currencyCode, decimal cost)
        {
            if(!this.ContainsKey(currencyCode))
            {
                this.Add(currencyCode, cost);
            }
            else
            {
                this[currencyCode] += cost;
            }
        }
    }
}
