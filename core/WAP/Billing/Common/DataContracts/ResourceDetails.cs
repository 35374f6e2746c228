/*
 * Name and count of one resource, with its total cost kept per currency.
 */
using System.Web.ApplicationServices;
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceDetails
    {
        public string Name { get; set; }

        public CostPerCurrency TotalCost { get; set; }

        public int TotalCount { get; set; }

        public string UserId { get; set; }

        public string CurrencySymbol { get; set; }

        /// <summary>
        /// TotalCost starts as an empty CostPerCurrency, so AddOrUpdateCost can be called at once.
        /// </summary>
        public ResourceDetails()
        {
            this.TotalCost = new CostPerCurrency();
        }
    }
}
