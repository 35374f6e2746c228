/*
 * Usage and cost of one metered resource, split into billable and included parts. The included
 * parts are worked out on each read.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceCostOut
    {
        public ResourceCostOut()
        {
        }

        public string ProviderName
        { get; set; }

        public string ServiceType
        { get; set; }

        public string MeteredResourceName
        { get; set; }

        public string MeteredResourceDisplayName
        { get; set; }

        public long MeteredResourceId
        { get; set; }

        public double Units
        { get; set; }

        public decimal Cost
        { get; set; }

        public double BillableUnits
        { get; set; }

        public decimal BillableCost
        { get; set; }

        /// <summary>
        /// With Units 100 and BillableUnits 60, IncludedUnits is 40. Nothing is stored, and the
        /// value goes negative if BillableUnits exceeds Units.
        /// </summary>
        public double IncludedUnits
        {
            get { return this.Units - this.BillableUnits; }
        }

        /// <summary>
        /// With Cost 50 and BillableCost 30, IncludedCost is 20. It is computed the same way as
        /// IncludedUnits.
        /// </summary>
        public decimal IncludedCost
        {
            get { return this.Cost - this.BillableCost; }
        }
        
        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }
    }
}
