/*
 * Usage and cost record for one metered resource of a subscription over a start-to-end span. It
 * holds raw units and cost, the billable share, the pricing entry id, markup and minimum-fee
 * details, and processing state. Every member is a plain auto-property implementing
 * IBillingMonthlyResourceSummary. Nothing here computes, checks or links the values.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingMonthlyResourceSummary : IBillingMonthlyResourceSummary
    {
        #region Properties

        public long Id { get; set; }

        public string SubscriptionId { get; set; }

        public string ProviderName { get; set; }

        public string ServiceType { get; set; }

        public string MeteredResourceName { get; set; }

        public string MeteredResourceDisplayName { get; set; }

        public long MeteredResourcePricingDataId { get; set; }

        public double Units { get; set; }

        public decimal Cost { get; set; }

        public double BillableUnits { get; set; }

        public decimal BillableCost { get; set; }

        public decimal UsageCost { get; set; }

        public bool IsMinimumMonthlyFeeApplied { get; set; }

        public double Count { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime CreatedTime { get; set; }

        public byte[] RowVersion { get; set; }

        /// <summary>
        /// IsProcessed, IsError, ErrorText and ProcessedTime are set independently; this class
        /// keeps no rule tying them together.
        /// </summary>
        public bool IsProcessed { get; set; }

        public bool IsError { get; set; }

        public string ErrorText { get; set; }

        public DateTime ProcessedTime { get; set; }

        public string PricingProfileHierarchy { get; set; }

        public decimal MarkupPercent { get; set; }

        #endregion

    }
}
