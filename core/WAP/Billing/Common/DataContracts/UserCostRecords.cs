namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// A datacontract for a user cost records.
    /// </summary>
    public class UserCostRecords
    {
        /// <summary>
        /// Subscription id.
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Billable cost.
        /// </summary>
        public decimal BillableCost { get; set; }
    }
}
