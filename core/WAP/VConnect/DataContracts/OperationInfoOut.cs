/*
 * Reports the state of one operation within a deployment: execution and result status, timing,
 * percent complete, retry limits and counts, host output, an optional parent operation id and
 * result data as JSON.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class OperationInfoOut
    {
        public long DeploymentId { get; set; }
        public long OperationId { get; set; }
        public long? ParentOperationId { get; set; }
        public string OperationName { get; set; }
        public string ExecutionStatus { get; set; }
        /// <summary>
        /// Start and completion times may be null, unlike ResultTimestamp, which always holds a
        /// value.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? CompletedTime { get; set; }
        public string ResultStatus { get; set; }
        public double PercentComplete { get; set; }
        public string ResultException { get; set; }
        public string ResultMessage { get; set; }
        public DateTime ResultTimestamp { get; set; }
        public int MaxRetryAttempts { get; set; }
        public int RetryCount { get; set; }
        public string HostOutput { get; set; }

        public string ResultDataJson { get; set; }

    }
}
