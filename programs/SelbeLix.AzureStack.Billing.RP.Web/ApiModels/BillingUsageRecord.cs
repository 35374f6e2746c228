namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels
{
    /// <summary>
    /// Represents detailed billing data.
    /// </summary>
    public sealed class BillingUsageRecord
    {
        /// <summary>
        /// Gets or sets Database Name.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets database size.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets database max size.
        /// </summary>
        public long MaxSize { get; set; }
    }
}
