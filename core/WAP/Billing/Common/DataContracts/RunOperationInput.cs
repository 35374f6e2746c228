namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System;

    /// <summary>
    /// Run Operation Input container.
    /// </summary>
    public class RunOperationInput
    {
        /// <summary>
        /// Job Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Start time for invoice reset operation.
        /// </summary>
        public DateTime ResetUsageTime { get; set; }
    }
}
