/*
 * Cost of one metered resource, along with the currency symbol and text used to show it.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class CostEstimateOut
    {
        public string MeteredResourceName { get; set; }

        public decimal Cost { get; set; }

        public string CurrencySymbol { get; set; }

        public string CurrencyText { get; set; }
    }
}
