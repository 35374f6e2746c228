using System;

namespace SelbeLix.WAP.Billing.ApiClient.OperationsData
{
    /// <summary>
    /// Status snapshot of one background operation, as returned for display.
    /// </summary>
    public class OperationInfoOut
    {
        /// <summary>
        /// Identifies the deployment the operation runs against, alongside the operation's own
        /// identifier.
        /// </summary>
        public long DeploymentId { get; set; }
        /// <summary>
        /// Gets or sets the operation identifier.
        /// </summary>
        /// <value>
        /// The operation identifier.
        /// </value>
        public long OperationId { get; set; }

        /// <summary>
        /// Gets or sets the name of the operation.
        /// </summary>
        /// <value>
        /// Name of the operation.
        /// </value>
        public string OperationName { get; set; }

        /// <summary>
        /// Gets or sets the execution status.
        /// </summary>
        /// <value>
        /// The execution status.
        /// </value>
        public string ExecutionStatus { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the completed time.
        /// </summary>
        /// <value>
        /// The completed time.
        /// </value>
        public DateTime? CompletedTime { get; set; }

        /// <summary>
        /// Gets or sets the result status.
        /// </summary>
        /// <value>
        /// The result status.
        /// </value>
        public string ResultStatus { get; set; }

        /// <summary>
        /// Gets or sets the percent complete.
        /// </summary>
        /// <value>
        /// The percent complete.
        /// </value>
        public double PercentComplete { get; set; }

        /// <summary>
        /// Gets or sets result exception.
        /// </summary>
        /// <value>
        /// The result exception.
        /// </value>
        public string ResultException { get; set; }

        /// <summary>
        /// Gets or sets the result message.
        /// </summary>
        /// <value>
        /// The result message.
        /// </value>
        public string ResultMessage { get; set; }

        /// <summary>
        /// Gets or sets the result time stamp.
        /// </summary>
        /// <value>
        /// The result time stamp.
        /// </value>
        public DateTime ResultTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the maximum retry attempts.
        /// </summary>
        /// <value>
        /// The maximum retry attempts.
        /// </value>
        public int MaxRetryAttempts { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>
        /// The retry count.
        /// </value>
        public int RetryCount { get; set; }
    }
}
