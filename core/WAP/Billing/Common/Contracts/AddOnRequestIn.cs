namespace SelbeLix.WAP.Billing.Common.Contracts
{
    using System;

    /// <summary>
    /// add on request in data contract
    /// </summary>
    public class AddOnRequestIn : IAddOnRequestStatusData
    {
        public long Id { get; set; }

        public string SubscriptionId { get; set; }

        public string AdminId { get; set; }

        public string PlanName { get; set; }

        public string AddOnName { get; set; }

        public string AddOnId { get; set; }

        public string AddOnInstanceId { get; set; }

        public DateTime CreatedTime { get; set; }

        public AddOnStatusEnum RequestStatus { get; set; }

        public string RequestStatusString { get; set; }

        public int RetryCount { get; set; }

        public bool IsDeleted { get; set; }
        /// <summary>
        /// DeletedTime and UpdatedTime are not nullable, so they read DateTime.MinValue until
        /// assigned, whatever IsDeleted says.
        /// </summary>
        public DateTime DeletedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        /// <summary>
        /// number of purchased add ons
        /// </summary>
        public int PurchaseCount { get; set; }

        /// <summary>
        /// error message returned by the subscription server
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Always returns null; this contract carries only the SubscriptionId, not the subscription
        /// itself.
        /// </summary>
        public ISubscriptionData GetSubscription()
        {
            return null;
        }
    }
}
