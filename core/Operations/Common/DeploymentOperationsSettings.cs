/*
 * Groups deployment operation settings as plain read-write properties with no validation, so each
 * stays zero until set.
 */
namespace SelbeLix.Operations.Common
{
    public class DeploymentOperationsSettings
    {
        public long DeploymentsRetentionPeriodDays { get; set; }

        public long CallLogRetentionDays { get; set; }

        public long NewDeploymentsCheckIntervalSeconds { get; set; }

        public long OperationAsyncCheckWaitTimeSeconds { get; set; }

        public long OperationRetryWaitTimeSeconds { get; set; }

        /// <summary>
        /// Unlike the other settings, this is decimal, so it can hold a fractional value.
        /// </summary>
        public decimal OperationExectionTimeoutHours { get; set; }
    }
}
