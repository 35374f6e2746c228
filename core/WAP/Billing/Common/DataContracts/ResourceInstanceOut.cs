/*
 * Describes one metered resource: its display name and id, count and units as text, a cost,
 * billable units and billable cost, and the currency symbols.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceInstanceOut
    {
        public string MeteredResourceDisplayName { get; set; }
        public long MeteredResourceId { get; set; }
        public string Count { get; set; }
        public string Units { get; set; }
        public decimal Cost { get; set; }

        public double BillableUnits { get; set; }
        public decimal BillableCost { get; set; }
        public string CurrencySymbol { get; set; }
        public string ISOCurrencySymbol { get; set; }

    }
}
