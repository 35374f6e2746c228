namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Operations Database Entity for Billing Monthly Running Summary Records
    /// </summary>
    [Table("BillingMonthlyRunningSummary")]
    public class BillingMonthlyRunningSummaryData :
        IBillingMonthlyResourceSummary
    {
        /// <summary>
        /// Gets or sets the unique identifier
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [Required]
        [MaxLength(128)]
        [Index("IX_SubscriptionId_MeteredResourceId_StartTime", Order = 0, IsUnique = true)]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the provider.
        /// </summary>
        [MaxLength(128)]
        public string ProviderName { get; set; }

        /// <summary>
        /// Gets or sets the type of the service.
        /// </summary>
        [MaxLength(128)]
        public string ServiceType { get; set; }

        /// <summary>
        /// Gets or sets the name of the metered resource.
        /// </summary>
        [MaxLength(128)]
        public string MeteredResourceName { get; set; }

        /// <summary>
        /// Gets or sets the name of the metered resource display.
        /// </summary>
        /// <value>
        /// The name of the metered resource display.
        /// </value>
        [MaxLength(500)]
        public string MeteredResourceDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the metered resource pricing data identifier.
        /// </summary>
        [Index("IX_SubscriptionId_MeteredResourceId_StartTime", Order = 1, IsUnique = true)]
        public long MeteredResourcePricingDataId { get; set; }

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        public Double Units { get; set; }

        /// <summary>
        /// Gets or sets the cost.
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// Gets or sets the billable units.
        /// </summary>
        /// <value>
        /// The billable units.
        /// </value>
        public Double BillableUnits { get; set; }

        /// <summary>
        /// Gets or sets the billable cost.
        /// </summary>
        /// <value>
        /// The billable cost.
        /// </value>
        public decimal BillableCost { get; set; }

        /// <summary>
        /// Gets or sets the usage cost.
        /// </summary>
        public decimal UsageCost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is minimum monthly fee applied.
        /// </summary>
        public bool IsMinimumMonthlyFeeApplied { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        public Double Count { get; set; }
        
        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        [Index("IX_SubscriptionId_MeteredResourceId_StartTime", Order = 2, IsUnique = true)]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The created time.
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// Timestamp for concurrency checks on records
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is processed.
        /// </summary>
        public bool IsProcessed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in erroe state.
        /// Error State means IsProcessed= true and this value is true.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// Gets or sets the processed time.
        /// </summary>
        public DateTime ProcessedTime { get; set; }

        /// <summary>
        /// Gets or sets the pricing profile hierarchy.
        /// </summary>
        public string PricingProfileHierarchy { get; set; }

        /// <summary>
        /// Gets or sets the markup percent.
        /// </summary>
        public decimal MarkupPercent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingMonthlyRunningSummaryData"/> class.
        /// </summary>
        public BillingMonthlyRunningSummaryData()
        {
            // Created time is taken in UTC at construction.
            this.CreatedTime = DateTime.UtcNow;
            // StartTime is the third key of the unique index; rows that keep this default for the
            // same subscription and pricing id collide with each other.
            this.StartTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.EndTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // SqlDateTime minimum marks "not processed yet" and stays inside the SQL datetime
            // range.
            this.ProcessedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingMonthlyRunningSummaryData"/> class.
        /// </summary>
        public BillingMonthlyRunningSummaryData(IBillingMonthlyResourceSummary data)
            : this()
        {
            // Mapped values replace the defaults; StartTime should be set here so the unique index
            // is not violated.
            DataMapper.Map(data, this);
        }
    }
}
