/*
 * Entity Framework entity for the BillingMonthlyResourceSummaries table. It holds one month's
 * units and cost totals for a metered resource in a subscription, together with processing status
 * and pricing details. SubscriptionId and MeteredResourcePricingDataId form a composite index, in
 * that column order. The parameterless constructor stamps the creation time in UTC and sets the
 * other dates to the SQL Server datetime minimum. The copy constructor runs that constructor first
 * and then lets DataMapper fill fields from any IBillingMonthlyResourceSummary.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Data.SqlTypes;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using Billing.Common.Contracts;
    using Billing.Common;

    using Common.Contracts;

    using SelbeLix.WAP.Billing.Common;

    using SelbeLix.WAP.Billing.Common.Contracts;

    [Table("BillingMonthlyResourceSummaries")]
    public class BillingMonthlyResourceSummaryData : IBillingMonthlyResourceSummary
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [MaxLength(128)]
        [Index("IX_SubscriptionId_MeteredResourceId", 1)]
        public string SubscriptionId { get; set; }

        [MaxLength(128)]
        public string ProviderName { get; set; }

        [MaxLength(128)]
        public string ServiceType { get; set; }

        [MaxLength(128)]
        public string MeteredResourceName { get; set; }

        [MaxLength(500)]
        public string MeteredResourceDisplayName { get; set; } // Current DisplayName (from MeteredResourcePricingDataId) may not be the same as at the time of billing

        [Index("IX_SubscriptionId_MeteredResourceId", 2)]
        public long MeteredResourcePricingDataId { get; set; }

        public double Units { get; set; }
        public decimal Cost { get; set; }

        public double BillableUnits { get; set; }
        public decimal BillableCost { get; set; }
        public decimal UsageCost { get; set; } // Needed for MinimumMonthlyFee rule

        public bool IsMinimumMonthlyFeeApplied { get; set; }

        // Count is here to support MinimumMonthlyFee rule. Eases DB calculations to find total actual usage for the month.
        public double Count { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public DateTime CreatedTime { get; set; }

        public bool IsProcessed { get; set; }
        public bool IsError { get; set; }

        public string ErrorText { get; set; }

        public DateTime ProcessedTime { get; set; }

        /// <summary>
        /// Not mapped, so Entity Framework never stores it or uses it as a concurrency token for
        /// this table.
        /// </summary>
        [NotMapped]
        public byte[] RowVersion { get; set; }

        public string PricingProfileHierarchy { get; set; }
        public decimal MarkupPercent { get; set; }

        public BillingMonthlyResourceSummaryData()
        {
            this.CreatedTime = DateTime.UtcNow;
            // SqlDateTime.MinValue is used because DateTime.MinValue lies below the range of the
            // SQL Server datetime type; these placeholders mark times not yet set and can still be
            // saved.
            this.StartTime = SqlDateTime.MinValue.Value;
            this.EndTime = SqlDateTime.MinValue.Value;
            this.ProcessedTime = SqlDateTime.MinValue.Value;
        }

        public BillingMonthlyResourceSummaryData(IBillingMonthlyResourceSummary data)
            : this()
        {
            // Runs after this(), so any values the mapper copies replace those defaults.
            DataMapper.Map<IBillingMonthlyResourceSummary, BillingMonthlyResourceSummaryData>(data, this);
        }

    }
}
