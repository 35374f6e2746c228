/*
 * Mutable record of one deployment step: its definition (provider, name, input, timeout, retry
 * limit), its run state and its last result. It implements IOperationData, so it can be built from
 * any other implementation of that interface.
 */
using System;

namespace SelbeLix.Infra.Operations.Common.DomainModel
{
    /// <summary>
    /// One step of a deployment, as the agent works with it.
    /// </summary>
    public class OperationInfo : IOperationData
    {
        /// <summary>
        /// Defaults are an empty input bag, the creation time in UTC and three retry attempts;
        /// every other field keeps its type default.
        /// </summary>
        public OperationInfo()
        {
            InputParameters = new JsonParameters();
            CreatedOn = DateTime.UtcNow;
            MaxRetryAttempts = 3;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so those defaults are in place before
        /// Helpers.DataMapper.Map copies from data.
        /// </summary>
        public OperationInfo(IOperationData data) : this()
        {
            Helpers.DataMapper.Map(data, this);
        }

        public long DeploymentId { get; set; }
        public long OperationId { get; set; }
        public string OperationName { get; set; }
        public string OperationLabel { get; set; }
        public string OperationDesc { get; set; }
        public int Order { get; set; }
        public string OperationProviderName { get; set; }
        public JsonParameters InputParameters { get; set; }
        /// <summary>
        /// OperationProcessor treats zero or less as unset and falls back to the configured timeout
        /// in hours.
        /// </summary>
        public int TimeoutSeconds { get; set; }
        public int MaxRetryAttempts { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool IsSkip { get; set; }
        public OperationExecutionStatus ExecutionStatus { get; set; }
        /// <summary>
        /// Uses Enum.ToString, so for a value that has several names in OperationExecutionStatus
        /// the text may be any one of them.
        /// </summary>
        public string ExecutionStatusString { get { return ExecutionStatus.ToString(); } }
        public string AssignedAgentId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompletedTime { get; set; }
        public int RetryCount { get; set; }
        public string AsyncState { get; set; }
        public string ResultException { get; set; }
        public string ResultMessage { get; set; }
        public JsonParameters ResultData { get; set; }
        public double PercentComplete { get; set; }
        public OperationResultStatus ResultStatus { get; set; }
        public DateTime ResultTimestamp { get; set; }
        public byte[] RowVersion { get; set; }
    }
}
