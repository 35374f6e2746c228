/*
 * Shared contracts of the operations framework: the parameter bag, the status enums, the
 * deployment and operation records and their interfaces, the result type with its factory methods,
 * and the provider, invoker, update-service and repository interfaces. A provider creates an
 * operation by name, and its run returns an OperationResult. That result's ResultStatus decides
 * whether the caller finishes, polls or retries, and the update service and repository persist the
 * outcome.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Infra.Operations.Common
{
    /// <summary>
    /// The operations framework's parameter bag; the same thing as SelbeLix.Operations.Common.JsonParameters.
    /// </summary>
    public class JsonParameters : SelbeLix.Operations.Common.JsonParameters
    {
        /// <summary>
        /// Each constructor only forwards to the base class, so all parsing and copying behavior
        /// lives there.
        /// </summary>
        public JsonParameters() { }
        public JsonParameters(string jsonData) : base(jsonData) { }
        public JsonParameters(SelbeLix.Operations.Common.JsonParameters jsonParams) : base(jsonParams) { }
        public JsonParameters(Dictionary<string, object> parameters) : base(parameters) { }
        public JsonParameters(Dictionary<string, string> parameters) : base(parameters) { }
    }

    /// <summary>
    /// State of a deployment or of one of its operations. Callers name some states in more than one
    /// way; those names share the value of the state they mean.
    /// </summary>
    public enum OperationExecutionStatus
    {
        /// <summary>
        /// Because names share values, Ready, Started and Created compare equal, and Enum.ToString
        /// on such a value may return any of its names; compare enum values rather than the
        /// StatusString or ExecutionStatusString text.
        /// </summary>
        Created = 0,
        None = Created,
        NotStarted = Created,
        Ready = Created,
        UnAssigned = Created,
        Started = Created,
        Assigned = 10,
        Queued = 20,
        Pending = Queued,
        Running = 30,
        Executing = Running,
        InProgress = Running,
        Retry = 50,
        Retrying = Retry,
        Paused = 100,
        CanceledByUser = 200,
        Cancelled = CanceledByUser,
        Canceled = CanceledByUser,
        CanceledByTimeout = 210,
        Skipped = 250,
        Error = 400,
        Faulted = Error,
        Rollback = 410,
        Completed = 500
    }

    /// <summary>
    /// Outcome of one run. Unknown is the zero value, so a result whose status was never set reads
    /// as Unknown. CompletedAsync means the operation is still working and is polled with its
    /// AsyncState, RetryableError asks the caller to run it again, and the two Completed values are
    /// final.
    /// </summary>
    public enum OperationResultStatus
    {
        Unknown = 0,
        CompletedAsync = 50,
        RetryableError = 100,
        CompletedWithSuccess = 200,
        CompletedWithError = 300
    }

    /// <summary>
    /// A deployment's stored state; StatusString has no setter, so implementations derive it, as
    /// DeploymentInfo does from Status.
    /// </summary>
    public interface IDeploymentData
    {
        long DeploymentId { get; set; }
        string DeploymentName { get; set; }
        string OwnerId { get; set; }
        string OwnerEmailId { get; set; }
        string ResourceId { get; set; }
        string ResourceType { get; set; }
        string ResourceName { get; set; }
        string OperationTemplateJson { get; set; }
        JsonParameters InputParameters { get; set; }
        string StatusString { get; }
        OperationExecutionStatus Status { get; set; }
        string Message { get; set; }
        string Exception { get; set; }
        DateTime CreatedOn { get; set; }
        DateTime StartTime { get; set; }
        DateTime CompletedTime { get; set; }
        string AssignedAgentId { get; set; }
        byte[] RowVersion { get; set; }
    }

    public class DeploymentInfo : IDeploymentData
    {
        /// <summary>
        /// CreatedOn and StartTime both start as the construction time in UTC; CompletedTime and
        /// the rest keep their defaults.
        /// </summary>
        public DeploymentInfo()
        {
            CreatedOn = DateTime.UtcNow;
            StartTime = DateTime.UtcNow;
        }

        /// <summary>
        /// The defaults are set before Helpers.DataMapper.Map copies from data, so a field the
        /// mapper does not write keeps its default.
        /// </summary>
        public DeploymentInfo(IDeploymentData data) : this()
        {
            Helpers.DataMapper.Map(data, this);
        }

        public long DeploymentId { get; set; }
        public string DeploymentName { get; set; }
        public string OwnerId { get; set; }
        public string OwnerEmailId { get; set; }
        public string ResourceId { get; set; }
        public string ResourceType { get; set; }
        public string ResourceName { get; set; }
        public string OperationTemplateJson { get; set; }
        /// <summary>
        /// Unlike OperationInfo, the constructor leaves InputParameters null.
        /// </summary>
        public JsonParameters InputParameters { get; set; }
        public string StatusString { get { return Status.ToString(); } }
        public OperationExecutionStatus Status { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime CompletedTime { get; set; }
        public string AssignedAgentId { get; set; }
        public byte[] RowVersion { get; set; }
    }

    /// <summary>
    /// Contract for stored operations; OperationProcessor reads InputParameters, TimeoutSeconds,
    /// MaxRetryAttempts, RetryCount, IsSkip, ResultStatus and AsyncState from it between passes.
    /// </summary>
    public interface IOperationData
    {
        long DeploymentId { get; set; }
        long OperationId { get; set; }
        string OperationName { get; set; }
        string OperationLabel { get; set; }
        string OperationDesc { get; set; }
        int Order { get; set; }
        string OperationProviderName { get; set; }
        JsonParameters InputParameters { get; set; }
        int TimeoutSeconds { get; set; }
        int MaxRetryAttempts { get; set; }
        DateTime CreatedOn { get; set; }
        bool IsSkip { get; set; }
        OperationExecutionStatus ExecutionStatus { get; set; }
        string ExecutionStatusString { get; }
        string AssignedAgentId { get; set; }
        DateTime StartTime { get; set; }
        DateTime CompletedTime { get; set; }
        int RetryCount { get; set; }
        string AsyncState { get; set; }
        string ResultException { get; set; }
        string ResultMessage { get; set; }
        JsonParameters ResultData { get; set; }
        double PercentComplete { get; set; }
        OperationResultStatus ResultStatus { get; set; }
        DateTime ResultTimestamp { get; set; }
        byte[] RowVersion { get; set; }
    }

    /// <summary>
    /// What one run of an operation returned.
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// ResultStatus is not set, so a plain new result is Unknown; PercentComplete starts at -1,
        /// and only GetSuccess sets it to 100.
        /// </summary>
        public OperationResult()
        {
            ResultTimestamp = DateTime.UtcNow;
            PercentComplete = -1;
        }

        public OperationResultStatus ResultStatus { get; set; }
        public string ResultMessage { get; set; }
        public string ResultException { get; set; }
        public string AsyncState { get; set; }
        public JsonParameters ResultData { get; set; }
        public double PercentComplete { get; set; }
        public DateTime ResultTimestamp { get; set; }
        /// <summary>
        /// Only GetSuccess fills HostOutput.
        /// </summary>
        public string HostOutput { get; set; }

        public static OperationResult GetSuccess(string message, string hostOutput = null)
        {
            return new OperationResult { ResultStatus = OperationResultStatus.CompletedWithSuccess, ResultMessage = message, HostOutput = hostOutput, PercentComplete = 100 };
        }

        /// <summary>
        /// Built on GetSuccess, so it also carries PercentComplete 100 and a null HostOutput.
        /// </summary>
        public static OperationResult GetSuccessWithResult(string message, JsonParameters resultData)
        {
            var result = GetSuccess(message);
            result.ResultData = resultData;
            return result;
        }

        /// <summary>
        /// Error results keep PercentComplete at -1 and a null AsyncState.
        /// </summary>
        public static OperationResult GetCompletedWithError(string message, string exception = null, JsonParameters resultData = null)
        {
            return new OperationResult { ResultStatus = OperationResultStatus.CompletedWithError, ResultMessage = message, ResultException = exception, ResultData = resultData };
        }

        /// <summary>
        /// OperationProcessor retries results of this kind until MaxRetryAttempts is reached.
        /// </summary>
        public static OperationResult GetRetryableError(string message, string exception = null)
        {
            return new OperationResult { ResultStatus = OperationResultStatus.RetryableError, ResultMessage = message, ResultException = exception };
        }
    }

    /// <summary>
    /// The minimum needed to create and run an operation: provider name, operation name and input.
    /// </summary>
    public interface IOperationInput
    {
        string OperationProviderName { get; set; }
        string OperationName { get; set; }
        JsonParameters InputParameters { get; set; }
    }

    public class OperationInput : IOperationInput
    {
        public string OperationProviderName { get; set; }
        public string OperationName { get; set; }
        public JsonParameters InputParameters { get; set; }
    }

    /// <summary>
    /// Builds a runnable operation by name from its input; OperationProcessor calls it anew on
    /// every pass, polling passes included.
    /// </summary>
    public interface IOperationsProvider
    {
        OperationContracts.IOperation Create(string operationName, JsonParameters inputParameters);
    }

    /// <summary>
    /// Looks up a provider by the name stored in OperationProviderName.
    /// </summary>
    public interface IOperationsProviderFactory
    {
        IOperationsProvider GetOperationProvider(string providerName);
    }

    /// <summary>
    /// Runs an operation from its input, or fetches the current result of one that answered with an
    /// async state.
    /// </summary>
    public interface IOperationInvoker
    {
        OperationResult Invoke(IOperationInput operationData);
        OperationResult GetAsyncResult(IOperationInput operationData, string asyncState);
    }

    /// <summary>
    /// Where an operation's progress is written while it runs.
    /// </summary>
    public interface IAgentOperationDataUpdateService
    {
        /// <summary>
        /// OpResultUpdater uses the ten-argument overload, which takes the result's fields one by
        /// one instead of an OperationResult.
        /// </summary>
        void UpdateOperation(IOperationData operation);
        void UpdateOperation(IOperationData opToExecute, DateTime completedTime, OperationExecutionStatus executionStatus, OperationResultStatus resultStatus, string message, string exception, string asyncState, double percentComplete, JsonParameters output, int retryCount = 0);
        void UpdateOperation(IOperationData opToExecute, OperationExecutionStatus execStatus, OperationResult result, bool isUpdateDb = true);
    }

    /// <summary>
    /// Storage of deployments and their operations.
    /// </summary>
    public interface IOperationsRepository
    {
        DomainModel.OperationInfo Add(IOperationData operationInfo);
        void AddOperations(IEnumerable<IOperationData> operations);
        IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId, IEnumerable<IOperationData> operations);
        void Update(IOperationData operationInfo);
        DeploymentInfo Add(IDeploymentData deploymentInfo);
        void Update(IDeploymentData deploymentInfo);
        DeploymentInfo GetDeployment(long deploymentId);
        IEnumerable<DomainModel.OperationInfo> GetDeploymentOperations(long deploymentId);
        int GetDeploymentsCount(OperationExecutionStatus status);
        /// <summary>
        /// The filters are Func delegates, so they run as code on OperationInfo objects rather than
        /// being passed on as expressions.
        /// </summary>
        int GetOperationsCount(long deploymentId, Func<DomainModel.OperationInfo, bool> filter);
        IEnumerable<DomainModel.OperationInfo> GetOperations(long deploymentId, Func<DomainModel.OperationInfo, bool> filter);
        DeploymentInfo FetchDeploymentForExecution(string agentId);
        DomainModel.OperationInfo FetchNextOperationToExecute(string agentId, long deploymentId);
        void PurgeDeployments(long retentionPeriod);
        IEnumerable<DeploymentInfo> GetAgentActiveDeploymentInfos(string agentId);
        IEnumerable<DeploymentInfo> GetAgentDeploymentsWithStatus(string agentId, OperationExecutionStatus status);
        int GetNotCompletedOperationsCount(string agentId, long deploymentId);
    }

    /// <summary>
    /// Timings of the deployment service; hours may be fractional.
    /// </summary>
    public class TemplateProcessorSettings
    {
        /// <summary>
        /// OperationProcessor multiplies OperationRetryWaitTimeSeconds by the retry count and waits
        /// OperationAsyncCheckWaitTimeSeconds between polls.
        /// </summary>
        public long NewTemplatesCheckIntervalSeconds { get; set; }
        public long OperationAsyncCheckWaitTimeSeconds { get; set; }
        public long OperationRetryWaitTimeSeconds { get; set; }
        /// <summary>
        /// Decimal, so OperationProcessor casts it to double before calling TimeSpan.FromHours.
        /// </summary>
        public decimal OperationExectionTimeoutHours { get; set; }
        public long RetentionPeriodDays { get; set; }
    }
}
