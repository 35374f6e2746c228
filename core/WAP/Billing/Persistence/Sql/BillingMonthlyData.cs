namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;

    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Billing monthly data
    /// </summary>
    [Table("BillingMonthlyRecords")]
    public class BillingMonthlyData :
        BillingRecordBase,
        IBillingMonthlyRecord
    {
        /// <summary>
        /// Gets or sets the number of usages in the billing record.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the usage cost.
        /// </summary>
        public decimal UsageCost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is minimum monthly fee applied.
        /// </summary>
        public bool IsMinimumMonthlyFeeApplied { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingMonthlyData"/> class.
        /// </summary>
        public BillingMonthlyData()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="BillingMonthlyData"/> class.</summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="meteredResourceName">Name of the metered resource.</param>
        public BillingMonthlyData(
            string subscriptionId,
            string providerName,
            string serviceType,
            string resourceId,
            string meteredResourceName)
            : base(subscriptionId, providerName, serviceType, resourceId, meteredResourceName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingMonthlyData"/> class.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <param name="meteredResourceName">Name of the metered resource.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public BillingMonthlyData(
            string subscriptionId,
            string providerName,
            string serviceType,
            string resourceId,
            string meteredResourceName,
            System.DateTime startTime,
            System.DateTime endTime)
            : base(subscriptionId, providerName, serviceType, resourceId, meteredResourceName, startTime, endTime)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingMonthlyData"/> class.
        /// </summary>
        /// <param name="data">The billing monthly resource data.</param>
        public BillingMonthlyData(IBillingMonthlyRecord data)
        {
            // Uses the mapper only; the base-class constructors with identifiers are not called on
            // this path.
            DataMapper.Map(data, this);
        }
    }
}
