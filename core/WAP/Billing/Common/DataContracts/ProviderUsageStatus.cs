namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System;

    /// <summary>
    /// Provider status data contract.
    /// </summary>
    public class ProviderUsageStatus
    {
        /// <summary>
        /// Backing field, so every stored value passes through ConsiderAsUtcTime.
        /// </summary>
        private DateTime? lastSeenTime;

        /// <summary>
        /// Provider Namespace
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Last Heart Beat Time
        /// </summary>
        public DateTime? LastSeenTime
        {
            get { return lastSeenTime; }
            // Applied on every set, including null.
            set { lastSeenTime = value.ConsiderAsUtcTime(); }
        }

        /// <summary>
        /// Current Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Status Message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Status Details.
        /// </summary>
        public string Details { get; set; }
    }
}
