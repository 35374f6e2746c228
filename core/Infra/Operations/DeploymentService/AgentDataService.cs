namespace SelbeLix.Infra.Operations.DeploymentService
{
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.DomainModel;
    using SelbeLix.Infra.Operations.Common.OperationContracts;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides utility methods to query agent-ralted information and perform agent-operation-execution-ralted activities from the reposiotry
    /// </summary>
    public class AgentDataService
    {
        /// <summary>
        /// Parameter key checked when no operation-specific "IsSkip_&lt;OpName&gt;" entry yields a
        /// valid boolean; compared in lowercase.
        /// </summary>
        public const string IsSkipOperationParamKey = "IsSkip";
        private IOperationsRepository _repository;
        private string _agentId;

        public string AgentId
        {
            get { return _agentId; }
            set { _agentId = value; }
        }

        public AgentDataService(string agentId, IOperationsRepository repository)
        {
            _agentId = agentId;
            _repository = repository;
        }

        /// <summary>
        /// Get count of unassigned deployments
        /// </summary>
        /// <returns>integer with count</returns>
        public int GetUnAssignedDeploymentsCount()
        {
            return _repository.GetDeploymentsCount(OperationExecutionStatus.UnAssigned);
        }

        /// <summary>
        /// Try to get new deployment for processing
        /// </summary>
        /// <returns>Deployment data</returns>
        public DeploymentInfo TryFetchUnAssignedDeploymentForExecution()
        {
            // The cheap count runs first so the fetch query is issued only when at least one
            // unassigned deployment exists; the count and fetch are separate calls, so the fetch
            // can still return null.
            int count = this.GetUnAssignedDeploymentsCount();
            if (count > 0) // bypass SELECT query
                return _repository.FetchDeploymentForExecution(_agentId);

            return null;
        }

        /// <summary>
        /// Create queued operations for assigned deployment
        /// </summary>
        public IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId)
        {
            var deploymentData = this._repository.GetDeployment(deploymentId);

            // Only the agent that owns the deployment may queue its operations, and only while it
            // is still Assigned, so a deployment is not queued twice.
            if (deploymentData.AssignedAgentId != this._agentId)
                throw ExceptionExtensions.Create("Invalid Deployment, specified deployment is not assigned to this agentId. DeploymentId: {0}", new object[] { deploymentId });

            if (deploymentData.Status != OperationExecutionStatus.Assigned)
                throw ExceptionExtensions.Create("Invalid Deployment. Deployment '{0}' is not in Assigned State. Current Deployment State: {1}", new object[] { deploymentId, deploymentData.Status });

            // Operations are queued in template order; Order starts at 1 and rises by one per
            // operation, e.g. three template steps get Order 1, 2, 3.
            OperationTemplate template = OperationTemplate.Load(deploymentData.OperationTemplateJson);

            List<OperationInfo> ops = new List<OperationInfo>();
            int i = 1;
            foreach (var op in template.Operations)
            {
                OperationInfo opInfo = new OperationInfo()
                {
                    DeploymentId = deploymentData.DeploymentId,
                    OperationName = op.Name,
                    OperationLabel = op.Label,
                    OperationDesc = op.Desc,
                    Order = i++,
                    CreatedOn = DateTime.UtcNow,
                    MaxRetryAttempts = op.MaxRetryAttempts
                };

                // Populate Parameters and Prepare OperationInfo
                // Copy Parameters from Template
                foreach (var p in op.Params)
                    opInfo.InputParameters.Add(p.Key, p.Value);

                // any parameter available at template level will be overriden by parameter at deployment level
                foreach (var p in deploymentData.InputParameters)
                {
                    // Lookups use the lowercased key, so a deployment value replaces a template
                    // value stored under the lowercase name; if no lowercase match exists the key
                    // is added with its original casing.
                    if (!opInfo.InputParameters.ContainsKey(p.Key.ToLower()))
                        opInfo.InputParameters.Add(p.Key, p.Value);
                    else
                        opInfo.InputParameters[p.Key.ToLower()] = p.Value;
                }

                // Determine whether operation needs to be skipped
                SetIsSkipFromInput(opInfo);

                // Skip flags are resolved after both parameter sets are merged, so a
                // deployment-level IsSkip value takes part.
                opInfo.OperationProviderName = op.Provider;
                ops.Add(opInfo);
            }

            return this._repository.QueueDeploymentOperationsForExecution(deploymentId, ops);
        }

        /// <summary>
        /// Marks an operation to skip if the deployment parameters contain key 'IsSkip_<OpName>' (without angular braces and OpName is replaced with actual operation name). Value must be BOOLEAN and not empty value.
        /// </summary>
        private void SetIsSkipFromInput(OperationInfo opInfo)
        {
            // first try "IsSkip_<OpName>" parameter ex IsSkip_StopVM
            string opSkipParamName = "IsSkip_" + opInfo.OperationName;
            // Parameter keys are looked up in lowercase, e.g. operation "StopVM" is checked as
            // "isskip_stopvm".
            opSkipParamName = opSkipParamName.ToLower(); // We are using lowercase comparision for input parameters
            // The generic "isskip" key is read only when the operation-specific key is absent or
            // not a valid boolean, so "IsSkip_StopVM=false" wins over "IsSkip=true".
            if (!SetIsSkipFromInput(opSkipParamName, opInfo))
            {
                //if Op specific is unavailable check for generic "IsSkip" 
                SetIsSkipFromInput(IsSkipOperationParamKey.ToLower(), opInfo);
            }
        }

        /// <summary>
        /// Tries to read the parameter from a specific key (skipOpParamName - specified in lowercase). It sets IsSkip and returns True if the parameter is found and is a valid boolean value.
        /// </summary>
        /// <param name="skipOpParamName">Key (parameter name) to search for</param>
        /// <param name="opInfo">Operation Info object to modify</param>
        private bool SetIsSkipFromInput(string skipOpParamName, OperationInfo opInfo)
        {
            // Returns false, leaving IsSkip untouched, when the key is missing, empty or not
            // "true"/"false"; a valid value sets IsSkip either way.
            if (opInfo.InputParameters.ContainsKey(skipOpParamName))
            {
                string isSkipParamValue = opInfo.InputParameters[skipOpParamName];
                bool isSkip = true;
                //True-False value is valid.
                //'' - empty value (but key found) MUST NOT set isSkip from input
                //Non boolean string MUST NOT set isSkip from input
                if (Boolean.TryParse(isSkipParamValue, out isSkip))
                {
                    opInfo.IsSkip = isSkip;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Read Deployment from Repository
        /// </summary>
        public DeploymentInfo GetDeployment(long deploymentId)
        {
            return this._repository.GetDeployment(deploymentId);
        }

        public IEnumerable<DeploymentInfo> GetMyActiveDeployments()
        {
            return this._repository.GetAgentActiveDeploymentInfos(_agentId);
        }

        public IEnumerable<DeploymentInfo> GetMyAssignedDeployments()
        {
            return GetMyDeploymentsWithStatus(OperationExecutionStatus.Assigned);
        }

        public IEnumerable<DeploymentInfo> GetMyQueuedDeployments()
        {
            return GetMyDeploymentsWithStatus(OperationExecutionStatus.Queued);
        }

        public IEnumerable<DeploymentInfo> GetMyRunningDeployments()
        {
            return GetMyDeploymentsWithStatus(OperationExecutionStatus.Running);
        }


        private IEnumerable<DeploymentInfo> GetMyDeploymentsWithStatus(OperationExecutionStatus status)
        {
            return this._repository.GetAgentDeploymentsWithStatus(_agentId, status);
        }

        public void PurgeDeployments(long retentionPeriod)
        {
            this._repository.PurgeDeployments(retentionPeriod);
        }


        /// <summary>
        /// Get count of not completed operations for the deployment
        /// </summary>
        /// <returns>integer with count</returns>
        public int GetNotCompletedOperationsCount(long deploymentId)
        {
            return this._repository.GetNotCompletedOperationsCount(_agentId, deploymentId);
        }

        /// <summary>
        /// Get count of queued operation for the deployment
        /// </summary>
        /// <returns>integer with count</returns>
        public int GetQueuedOperationsCount(int deploymentId)
        {
            // The deployment id is passed to the repository; the predicate filters by agent and
            // queued status.
            return this._repository.GetOperationsCount(deploymentId, (o) => o.AssignedAgentId == _agentId
                && o.ExecutionStatus == OperationExecutionStatus.Queued);
        }

        /// <summary>
        /// Get list of queued operation for the deployment
        /// </summary>
        /// <returns>queued operations</returns>
        public IEnumerable<OperationInfo> GetQueuedOperations(long deploymentId)
        {
            return this._repository.GetOperations(deploymentId, o => o.AssignedAgentId == _agentId
                && o.DeploymentId == deploymentId
                && o.ExecutionStatus == OperationExecutionStatus.Queued);
        }

        /// <summary>
        /// Gets pending operations from db and returns them ordered by execution order.
        /// </summary>
        public IEnumerable<OperationInfo> GetPendingOperations(long deploymentId)
        {
            // Running and InProgress operations of this agent, lowest Order first.
            return this._repository.GetOperations(deploymentId,
                                                        o => (o.AssignedAgentId == _agentId) &&
                                                             (o.ExecutionStatus == OperationExecutionStatus.Running ||
                                                              o.ExecutionStatus == OperationExecutionStatus.InProgress)).OrderBy(d => d.Order);
        }

        /// <summary>
        /// Fetch next operation to execute
        /// </summary>
        /// <remarks>Works for both initial execution and restarts.</remarks>
        /// <returns>Operation to execute</returns>
        public OperationInfo FetchNextOperationToExecute(long deploymentId)
        {
            // An operation already Running or InProgress is resumed before any new one is fetched,
            // so after a restart the agent continues the interrupted step instead of starting the
            // next.
            OperationInfo doRunningOp = this._repository.GetOperations(deploymentId,
                                                        o => (o.AssignedAgentId == _agentId) &&
                                                             (o.ExecutionStatus == OperationExecutionStatus.Running ||
                                                              o.ExecutionStatus == OperationExecutionStatus.InProgress)).OrderBy(d => d.Order).FirstOrDefault();
            if (doRunningOp != null)
                return doRunningOp;

            return this._repository.FetchNextOperationToExecute(_agentId, deploymentId);
        }

        /* Data Updation methods */
        public void UpdateOperation(IOperationData operation)
        {
            this._repository.Update(operation);
        }

        public void UpdateDeployment(IDeploymentData deploymentData)
        {
            this._repository.Update(deploymentData);
        }

        public void UpdateOperation(IOperationData opToExecute, DateTime completedTime, OperationExecutionStatus executionStatus, OperationResultStatus resultStatus, string message, string exception, string asyncState, double percentComplete, JsonParameters output, int retryCount = 0)
        {
            opToExecute.ExecutionStatus = executionStatus;
            opToExecute.AsyncState = asyncState;
            opToExecute.ResultStatus = resultStatus;
            // A negative percentage leaves the stored progress unchanged.
            if (percentComplete >= 0)
                opToExecute.PercentComplete = percentComplete;
            opToExecute.CompletedTime = completedTime;
            opToExecute.ResultException = exception;
            opToExecute.ResultMessage = message;
            opToExecute.ResultData = output;
            opToExecute.ResultTimestamp = completedTime;
            // A retry count of zero or less keeps the stored RetryCount.
            if (retryCount > 0)
            {
                opToExecute.RetryCount = retryCount;
            }

            this._repository.Update(opToExecute);
        }

        public void UpdateOperation(IOperationData opToExecute, OperationExecutionStatus execStatus, OperationResult result, bool isUpdateDb = true)
        {
            if (result != null)
            {
                // Passing 0 as retryCount keeps the existing RetryCount.
                UpdateOperation(opToExecute, result.ResultTimestamp, execStatus, result.ResultStatus, result.ResultMessage, result.ResultException, result.AsyncState, result.PercentComplete, result.ResultData, 0);
            }

            // When a result is given, the overload above has already written to the repository, so
            // this makes a second update.
            if (isUpdateDb)
            {
                this._repository.Update(opToExecute);
            }
        }

    }
}
