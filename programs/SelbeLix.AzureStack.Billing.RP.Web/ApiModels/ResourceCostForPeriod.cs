/*
 * Carries one metered resource's usage and cost for a subscription over the StartTime to EndTime
 * window, with the included share derived as totals minus billable amounts.
 */
#pragma warning disable 1591
namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels
{
    using System;

    public class ResourceCostForPeriod
    {
        public string SubscriptionId { get; set; }
        public string ProviderName { get; set; }
        public string PlanName { get; set; }
        public string SubscriptionName { get; set; }
        public string ServiceType { get; set; }
        public string MeteredResourceName { get; set; }
        public string MeteredResourceDisplayName { get; set; }
        public long MeteredResourceId { get; set; }
        public double Units { get; set; }
        public decimal Cost { get; set; }
        public double BillableUnits { get; set; }
        public decimal BillableCost { get; set; }
        public string ISOCurrencySymbol { get; set; }
        public string CurrencySymbol { get; set; }
        public int ResourceCount { get; set; }

        /// <summary>
        /// Computed on every read: Units 100 with BillableUnits 60 gives 40 included units, and
        /// IncludedCost works the same way in decimal.
        /// </summary>
        public double IncludedUnits { get { return (this.Units - this.BillableUnits); } }
        public decimal IncludedCost { get { return (this.Cost - this.BillableCost); } }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
