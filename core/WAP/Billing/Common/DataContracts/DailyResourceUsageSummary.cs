/*
 * Data holders for per-resource usage. BillingResourceDailySummary records one resource's units
 * and costs for a span, together with subscription, plan and currency details, and derives the
 * included parts by subtraction. ResourceDataCollection groups ResourceData points, each a units
 * and cost value for a span, under one metered resource and resource id.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingResourceDailySummary
    {
        #region Properties

        public string SubscriptionId { get; set; }

        public string ProviderName { get; set; }

        public string PlanName { get; set; }

        public string SubscriptionName { get; set; }

        public string ServiceType { get; set; }

        public string MeteredResourceName { get; set; }

        public string MeteredResourceDisplayName { get; set; }

        public long MeteredResourcePricingDataId { get; set; }

        public string ResourceId { get; set; }
        /// <summary>
        /// The JSON text and the Properties dictionary are separate properties; nothing here keeps
        /// them in sync.
        /// </summary>
        public string PropertiesJson { get; set; }

        public IDictionary<string, string> Properties { get; set; }

        public double Units { get; set; }

        /// <summary>
        /// Included units are whatever is not billable: 10 units with 4 billable gives 6. The
        /// result is negative if billable units exceed units.
        /// </summary>
        public double IncludedUnits
        {
            get { return Units - BillableUnits; }
        }

        public decimal Cost { get; set; }

        /// <summary>
        /// Same subtraction for money: cost 50 with billable cost 35 gives 15 included.
        /// </summary>
        public decimal IncludedCost
        {
            get { return Cost - BillableCost; }
        }

        public double BillableUnits { get; set; }

        public decimal BillableCost { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        public string AdminId { get; set; }

        #endregion

        #region Constructors

        public BillingResourceDailySummary()
        {
            // Starts with an empty dictionary using the default case-sensitive string comparer, so
            // "Size" and "size" are separate keys.
            Properties = new Dictionary<string, string>();
        }

        #endregion
    }


    public class ResourceDataCollection
    {
        public string ProviderName { get; set; }

        public string ServiceType { get; set; }

        public string MeteredResourceName { get; set; }

        public string MeteredResourceDisplayName { get; set; }

        public long MeteredResourcePricingDataId { get; set; }

        public string ResourceId { get; set; }

        public List<ResourceData> Data { get; set; }

        public ResourceDataCollection()
        {
            // Data starts as an empty list, so points can be added without a null check.
            Data = new List<ResourceData>();
        }
    }

    public class ResourceData
    {
        public double Units { get; set; }

        public decimal Cost { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
