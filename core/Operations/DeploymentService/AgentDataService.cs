/*
 * Gives an agent access to deployments and their operations in an IOperationsRepository, and
 * limits every operation query to the agent id it holds. It finds unassigned deployments and
 * expands an assigned deployment's template into ordered OperationInfo records with merged input
 * parameters and skip flags, then hands them to the repository to queue. It later picks the next
 * operation to run, preferring one already running or retrying, and saves operation results and
 * deployment changes through the repository. SingleOperationUpdateDataService also uses the static
 * UpdateOperationData to set result fields without a repository.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using System.Linq;

namespace SelbeLix.Operations.DeploymentService
{
    public class AgentDataService : IAgentOperationDataUpdateService
    {
        /// <summary>
        /// A parameter named IsSkip applies to every operation. IsSkip_ followed by an operation
        /// name applies to that operation only and takes precedence.
        /// </summary>
        public const string IsSkipOperationParamKey = "IsSkip";
        private IOperationsRepository _repository;
        private string _agentId;
        public string AgentId { get { return _agentId; } set { _agentId = value; } }
        public AgentDataService(string agentId, IOperationsRepository repository)
        {
            _agentId = agentId;
            _repository = repository;
        }

        public int GetUnAssignedDeploymentsCount()
        {
           return _repository.GetDeploymentsCount(OperationExecutionStatus.Created);
        }

        public DeploymentInfo TryFetchUnAssignedDeploymentForExecution()
        {
            int count = GetUnAssignedDeploymentsCount();
            // A fetch is tried only when at least one deployment is in the Created state;
            // otherwise null is returned.
            if (count > 0)
            {
                return _repository.FetchDeploymentForExecution(_agentId);
            }
            else
                return null;                    
        }

       
        public IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId)
        {
            var deployment = _repository.GetDeployment(deploymentId);
            // Deployments assigned to a different agent are rejected before any state changes.
            if (deployment.AssignedAgentId != _agentId)
            {
                throw ExceptionExtensions.Create("Invalid Deployment, specified deployment is not assigned to this agentId. DeploymentId: {0}", deploymentId);
            }
            // Only deployments in the Created or Assigned state are accepted; after this check the
            // status is set to Assigned.
            if (deployment.Status != OperationExecutionStatus.Assigned && deployment.Status != OperationExecutionStatus.Created)
            {
                throw ExceptionExtensions.Create("Invalid Deployment. Deployment '{0}' is not in Assigned State. Current Deployment State: {1}",deploymentId, deployment.Status);
            }

            deployment.Status = OperationExecutionStatus.Assigned;



            var template = OperationTemplate.Load(deployment.OperationTemplateJson);

            var examples = new List<OperationInfo>();
            // Order starts at 1 and follows the template's operation sequence, so the first
            // template operation gets Order 1.
            var order = 1;
            foreach (var item in template.Operations)
            {
                var opInfo = new OperationInfo
                {
                    DeploymentId = deployment.DeploymentId,                    
                    OperationName = item.Name,
                    OperationLabel = item.Label,
                    OperationDesc = item.Desc,
                    Order = order++,
                    OperationId= order,
                    CreatedOn = DateTime.UtcNow,
                    MaxRetryAttempts = item.MaxRetryAttempts
                    
                };

                // Template parameters are copied first. Deployment parameters below then replace a
                // value whose key matches the lowercased deployment key, or are added otherwise.
                // For example, template timeout=10 and deployment timeout=20 give the operation
                // 20.
                foreach (var p in item.Params)
                {
                    opInfo.InputParameters.Add(p.Key, p.Value);
                }
                if(deployment.InputParameters == null)
                {
                    // A missing deployment parameter set is replaced with an empty one so the
                    // merge loop can run.
                    deployment.InputParameters = new JsonParameters();
                }
                foreach(var p in deployment.InputParameters)
                {
                    if (!opInfo.InputParameters.ContainsKey(p.Key.ToLower()))
                    {
                        opInfo.InputParameters.Add(p.Key, p.Value);
                    }
                    else
                    {
                        opInfo.InputParameters[p.Key.ToLower()] = p.Value;
                    }
                }

                SetIsSkipFromInput(opInfo);
              
                opInfo.OperationProviderName = item.Provider;

               

                examples.Add(opInfo);
                
            }

            return _repository.QueueDeploymentOperationsForExecution(deploymentId, examples);
        }

        private void SetIsSkipFromInput(OperationInfo opInfo)
        {
            const string skipOpPrefix = IsSkipOperationParamKey + "_";

            // The operation-specific key is lowercased, so an operation named Backup gives
            // isskip_backup, and it is tried before the general key.
            var skipOpParamName = (skipOpPrefix + opInfo.OperationName).ToLower();

            if(!SetIsSkipFromInput(skipOpParamName, opInfo))
            {

                // The general key is used only when the specific key is absent or does not hold a
                // valid boolean.
                SetIsSkipFromInput(IsSkipOperationParamKey.ToLower(), opInfo);
            }

        }

        private bool SetIsSkipFromInput(string skipOpParamName, OperationInfo opInfo)
        {
            if (opInfo.InputParameters.ContainsKey(skipOpParamName))
            {

                var inputVal = opInfo.InputParameters[skipOpParamName];
                bool bVal = true;
                // A value other than true or false, in any letter case, leaves IsSkip as it was
                // and returns false, so the caller falls back to the general key.
                if (bool.TryParse(inputVal, out bVal))
                {
                    opInfo.IsSkip = bVal;
                    return true;
                }
            }

            return false;
        }

        public DeploymentInfo GetDeployment(long deploymentId)
        {
            return _repository.GetDeployment(deploymentId);
        }
        public int GetNotCompletedOperationsCount(long deploymentId)
        {
            // Counts this agent's operations in the deployment with any status except Completed,
            // errors and cancellations included.
            return _repository.GetOperationsCount(deploymentId, (o) => o.AssignedAgentId == _agentId && o.DeploymentId == deploymentId &&
            !(o.ExecutionStatus == OperationExecutionStatus.Completed));
        }

        public int GetQueuedOperationsCount(int deploymentId)
        {
            return _repository.GetOperationsCount(deploymentId, (o) => o.AssignedAgentId == _agentId && o.DeploymentId == deploymentId &&
            o.ExecutionStatus == OperationExecutionStatus.Queued);
        }
        public IEnumerable<OperationInfo> GetQueuedOperations(long deploymentId)
        {
            return _repository.GetOperations(deploymentId, (o) => o.AssignedAgentId == _agentId && o.DeploymentId == deploymentId &&
            o.ExecutionStatus == OperationExecutionStatus.Queued);
        }

        public IEnumerable<OperationInfo> GetPendingOperations(long deploymentId)
        {
            return _repository.GetOperations(deploymentId, (o) => o.AssignedAgentId == _agentId && o.DeploymentId == deploymentId &&
            (o.ExecutionStatus == OperationExecutionStatus.Running || o.ExecutionStatus == OperationExecutionStatus.Retry)).
                OrderBy(d => d.Order);
        }

        public OperationInfo FetchNextOperationToExecute(long deploymentId)
        {
            // An operation already in Running or Retry takes priority, lowest Order first, so
            // unfinished work resumes before the repository is asked for a new operation.
            var opInRunningState = _repository.GetOperations(deploymentId, (o) => o.AssignedAgentId == _agentId && o.DeploymentId == deploymentId &&
           (o.ExecutionStatus == OperationExecutionStatus.Running || o.ExecutionStatus == OperationExecutionStatus.Retry)).
               OrderBy(d => d.Order).FirstOrDefault();

            if (opInRunningState != null)
            {
                return opInRunningState;
            }
            return _repository.FetchNextOperationToExecute(_agentId, deploymentId);
        }
        
        public void UpdateOperation(IOperationData operation)
        {
            _repository.Update(operation);
        }

        public void UpdateDeployment(IDeploymentData deploymentData)
        {
            _repository.Update(deploymentData);
        }

        public void UpdateOperation(IOperationData opToExecute, DateTime completedTime, OperationExecutionStatus executionStatus, OperationResultStatus resultStatus, string message, string exception, string asyncState, double percentComplete, JsonParameters output, int retryCount = 0)
        {
            // Sets the fields in memory first, then saves the operation.
            UpdateOperationData(opToExecute, completedTime, executionStatus, resultStatus, message, exception, asyncState, percentComplete, output, retryCount);
            _repository.Update(opToExecute);
        }

        public static void UpdateOperationData(IOperationData opToExecute, DateTime completedTime, OperationExecutionStatus executionStatus, OperationResultStatus resultStatus, string message, string exception, string asyncState, double percentComplete, JsonParameters output, int retryCount)
        {
            opToExecute.ExecutionStatus = executionStatus;
            opToExecute.AsyncState = asyncState;
            opToExecute.ResultStatus = resultStatus;
            // A negative percentComplete keeps the previous value, so a caller can pass -1 when
            // progress has not changed.
            if(percentComplete >= 0)
                opToExecute.PercentComplete = percentComplete;
            // completedTime is written both here and to ResultTimestamp below.
            opToExecute.CompletedTime = completedTime;
            opToExecute.ResultException = exception;
            opToExecute.ResultMessage = message;
            opToExecute.ResultData = output;
            opToExecute.ResultTimestamp = completedTime;
            // The default retryCount of 0 keeps the stored count instead of resetting it.
            if (retryCount > 0)
            {
                opToExecute.RetryCount = retryCount;
            }
        }

        public void UpdateOperation(IOperationData opToExecute, OperationExecutionStatus execStatus, OperationResult result, bool isUpdateDb = true)
        {
            if (result != null)
            {
                // With a null result, only the optional save below runs, and the fields stay as
                // they were.
                UpdateOperation(opToExecute, result.ResultTimestamp, execStatus, result.ResultStatus, result.ResultMessage, result.ResultException, result.AsyncState, result.PercentComplete, result.ResultData);
            }

            if(isUpdateDb)
                _repository.Update(opToExecute);
        }
    }
}
