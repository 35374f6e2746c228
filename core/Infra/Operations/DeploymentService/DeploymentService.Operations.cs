/*
 * Runs queued deployments on this agent as parallel tasks up to a limit. Each deployment is
 * expanded from its JSON template into numbered operations and queued in the repository, and its
 * operations are then fetched and run one after another. Each operation is executed, polled while
 * it reports WaitingForAsyncCompletion and retried on RetryableError, and its final state and the
 * deployment's status are written back. A shared stop event is checked between steps and serves as
 * the wait in polling and retry pauses, so a stop shortens waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.Infra.Operations.DeploymentService
{
    /// <summary>
    /// The same service over the SelbeLix.Operations.* family (vConnect's start, WebAppLifecycleEventHandler): deployments of
    /// that repository run on this agent, one task each, their operations in order, with retries and
    /// polling of asynchronous results.
    /// </summary>
    public partial class DeploymentService : IBackgroundService
    {
        private readonly string _agentId;
        private readonly int _maxParallel;
        private readonly SelbeLix.Operations.Common.IOperationsRepository _opsRepository;
        private readonly SelbeLix.Operations.Common.IOperationsProviderFactory _opsFactory;
        private readonly DeploymentOperationsSettings _opsSettings;
        private readonly List<Task> _running = new List<Task>();

        public DeploymentService(string agentId, SelbeLix.Operations.Common.IOperationsRepository repository, SelbeLix.Operations.Common.IOperationsProviderFactory operationsProviderFactory, DeploymentOperationsSettings settings, int maxParallelDeployments)
        {
            _agentId = agentId;
            _opsRepository = repository;
            _opsFactory = operationsProviderFactory;
            _opsSettings = settings;
            // Zero or a negative limit becomes 1, so at least one deployment can run.
            _maxParallel = Math.Max(1, maxParallelDeployments);
        }

        /// <summary>
        /// Deployments this agent left unfinished at its last stop are handed back to be run again.
        /// </summary>
        public void Initialize()
        {
            if (_opsRepository == null)
            {
                return;
            }
            var agentId = _agentId;
            // ToList reads all matches before any is updated, so the loop does not enumerate while
            // it writes; each match is put back to Created for a later fetch.
            foreach (var deployment in _opsRepository.GetDeployments(d => d.AssignedAgentId == agentId && d.StatusString == "Assigned").ToList())
            {
                deployment.Status = DeploymentStatus.Created;
                _opsRepository.Update(deployment);
            }
        }

        public IAgentHealthData GetHealth()
        {
            // Health reflects only whether _thread is set; MachineName carries the agent id, while
            // AgentId is the fixed service name.
            var running = _thread != null;
            return new SelbeLix.WAP.VConnect.Api.Data.AgentHealthData
            {
                AgentId = "DeploymentService",
                MachineName = _agentId,
                IsEnabled = running,
                HealthStatus = running ? AgentHealthStatus.Healthy : AgentHealthStatus.Stopped,
                Timestamp = DateTime.UtcNow,
                LastUpdateTimestamp = DateTime.UtcNow
            };
        }

        private void CheckOperationsDeployments()
        {
            // Purges run only with a positive deployment retention, at most once a day after
            // _lastPurge; call logs are purged in the same pass with their own retention.
            if (_opsSettings.DeploymentsRetentionPeriodDays > 0 && DateTime.UtcNow - _lastPurge > TimeSpan.FromDays(1))
            {
                _opsRepository.PurgeDeployments(_opsSettings.DeploymentsRetentionPeriodDays);
                _opsRepository.PurgeCallLogs(_opsSettings.CallLogRetentionDays);
                _lastPurge = DateTime.UtcNow;
            }

            // The lock keeps this list consistent with StopOperationsDeployments. Finished tasks
            // are dropped first, then deployments are fetched until the limit is reached, a stop
            // is signalled or none is left: with a limit of 3 and 1 task running, at most 2 are
            // started.
            lock (_running)
            {
                _running.RemoveAll(t => t.IsCompleted);
                while (_running.Count < _maxParallel && !_stopEvent.WaitOne(0))
                {
                    var deployment = _opsRepository.FetchDeploymentForExecution(_agentId);
                    if (deployment == null)
                    {
                        break;
                    }
                    _running.Add(Task.Run(() => RunDeployment(deployment)));
                }
            }
        }

        private void StopOperationsDeployments()
        {
            lock (_running)
            {
                // Waits at most 30 seconds in all; tasks still running after that are left to
                // finish on their own.
                Task.WaitAll(_running.ToArray(), TimeSpan.FromSeconds(30));
            }
        }

        private void RunDeployment(IDeploymentData deployment)
        {
            try
            {
                // Template parameters first, the deployment's own parameters over them.
                var template = OperationTemplate.Load(deployment.OperationTemplateJson);
                var order = 1;
                // Order is a captured counter advanced inside the projection, and ToList runs that
                // projection once, so the kept operations get 1, 2, 3 in template order after
                // NoOperation items are dropped.
                var operations = template.Operations.Where(o => o.Type != OperationTemplateItemType.NoOperation).Select(o =>
                {
                    var input = new JsonParameters();
                    // The cast binds before ??, so a null Params map gives an empty loop instead
                    // of an exception.
                    foreach (var p in (IDictionary<string, string>)o.Params ?? new JsonParameters())
                    {
                        input.AddOrUpdate(p.Key, p.Value);
                    }
                    foreach (var p in (IDictionary<string, string>)deployment.InputParameters ?? new JsonParameters())
                    {
                        input.AddOrUpdate(p.Key, p.Value);
                    }
                    return (IOperationData)new OperationInfo
                    {
                        DeploymentId = deployment.DeploymentId,
                        OperationName = o.Name,
                        OperationLabel = o.Label,
                        OperationDesc = o.Desc,
                        OperationProviderName = o.Provider,
                        MaxRetryAttempts = o.MaxRetryAttempts,
                        InputParameters = input,
                        Order = order++,
                        CreatedOn = DateTime.UtcNow,
                        ExecutionStatus = OperationExecutionStatus.Queued
                    };
                }).ToList();
                _opsRepository.QueueDeploymentOperationsForExecution(deployment.DeploymentId, operations);
                SetDeploymentStatus(deployment, DeploymentStatus.Running, null, null);

                OperationInfo operation;
                var results = new JsonParameters();   // the earlier operations' output, over the later ones' input
                while (!_stopEvent.WaitOne(0) && (operation = _opsRepository.FetchNextOperationToExecute(_agentId, deployment.DeploymentId)) != null)
                {
                    // Among results, later output wins on a shared key: if the first operation
                    // returns x=1 and the second x=2, the third sees x=2.
                    foreach (var p in results) operation.InputParameters.AddOrUpdate(p.Key, p.Value);
                    var result = RunOperation(operation);
                    if (result.ResultStatus != OperationResultStatus.CompletedWithSuccess)
                    {
                        // The first operation that does not succeed ends the deployment as Failed
                        // with its message, and the operations after it are not run.
                        SetDeploymentStatus(deployment, DeploymentStatus.Failed, result.ResultMessage, result.ResultException);
                        return;
                    }
                    foreach (var p in (IDictionary<string, string>)result.ResultData ?? new JsonParameters()) results.AddOrUpdate(p.Key, p.Value);
                }
                // On a stop the status stays Running; only a loop that ran out of operations marks
                // the deployment Completed.
                if (!_stopEvent.WaitOne(0))
                {
                    SetDeploymentStatus(deployment, DeploymentStatus.Completed, null, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from template loading or the repository, marks the
                // deployment Error.
                SetDeploymentStatus(deployment, DeploymentStatus.Error, ex.Message, ex.ToString());
            }
        }

        private OperationResult RunOperation(OperationInfo operation)
        {
            // One deadline serves all attempts: the hours setting, or 6 when it is zero or less;
            // it limits only async polling, not retries after RetryableError.
            var deadline = DateTime.UtcNow.AddHours((double)(_opsSettings.OperationExectionTimeoutHours > 0 ? _opsSettings.OperationExectionTimeoutHours : 6));
            OperationResult result;
            while (true)
            {
                operation.ExecutionStatus = OperationExecutionStatus.Running;
                _opsRepository.Update(operation);
                result = ExecuteOperation(operation);
                // Each wait lasts at least one second and ends early if the stop event is set,
                // which also ends polling.
                while (result.ResultStatus == OperationResultStatus.WaitingForAsyncCompletion && DateTime.UtcNow < deadline
                    && !_stopEvent.WaitOne(TimeSpan.FromSeconds(Math.Max(1, _opsSettings.OperationAsyncCheckWaitTimeSeconds))))
                {
                    // A poll result without AsyncState keeps the previous state, so the next poll
                    // still has one.
                    operation.AsyncState = result.AsyncState ?? operation.AsyncState;
                    result = ExecuteOperation(operation, true);
                }
                // Reached both on timeout and on a stop during polling.
                if (result.ResultStatus == OperationResultStatus.WaitingForAsyncCompletion)
                {
                    result = OperationResult.GetCompletedWithError("The operation did not finish in time.");
                }
                // The loop ends on any other status, once RetryCount exceeds MaxRetryAttempts, or
                // when the stop event is set during the retry pause. Starting from RetryCount 0
                // with MaxRetryAttempts 3, the operation runs with RetryCount 0 through 4, five
                // executions in all.
                if (result.ResultStatus != OperationResultStatus.RetryableError || operation.RetryCount > operation.MaxRetryAttempts
                    || _stopEvent.WaitOne(TimeSpan.FromSeconds(Math.Max(0, _opsSettings.OperationRetryWaitTimeSeconds))))
                {
                    break;
                }
                operation.RetryCount++;
            }

            operation.ExecutionStatus = result.ResultStatus == OperationResultStatus.CompletedWithSuccess ? OperationExecutionStatus.Completed : OperationExecutionStatus.Error;
            // A RetryableError that ran out is stored as CompletedWithError, while the caller
            // still receives it as RetryableError; RunDeployment treats either as failure.
            operation.ResultStatus = result.ResultStatus == OperationResultStatus.RetryableError ? OperationResultStatus.CompletedWithError : result.ResultStatus;
            operation.ResultMessage = result.ResultMessage;
            operation.ResultException = result.ResultException;
            operation.ResultData = result.ResultData;
            operation.HostOutput = result.HostOutput;
            // Set to 100 for every outcome, failures included.
            operation.PercentComplete = 100;
            operation.ResultTimestamp = operation.CompletedTime = DateTime.UtcNow;
            _opsRepository.Update(operation);
            return result;
        }

        private OperationResult ExecuteOperation(OperationInfo operation, bool poll = false)
        {
            try
            {
                if (operation.IsSkip)
                {
                    return OperationResult.GetSuccess("Skipped");
                }
                var executable = _opsFactory.GetOperationProvider(operation.OperationProviderName).Create(operation.OperationName, operation.InputParameters);
                // Operations derived from AbstractOperation are given their deployment and
                // operation ids before they run.
                if (executable is AbstractOperation withIds)
                {
                    withIds.DeploymentId = operation.DeploymentId;
                    withIds.OperationId = operation.OperationId;
                }
                // A null return becomes CompletedWithError, so callers always get a result.
                return (poll ? executable.GetAsyncResult(operation.AsyncState) : executable.Execute()) ?? OperationResult.GetCompletedWithError("No result.");
            }
            catch (Exception ex)
            {
                // Exceptions here become final errors, not retryable ones, so RunOperation does
                // not retry them.
                return OperationResult.GetCompletedWithError(ex.Message, ex.ToString());
            }
        }

        private void SetDeploymentStatus(IDeploymentData deployment, DeploymentStatus status, string message, string exception)
        {
            // The stored record is reloaded and updated instead of the passed object; this method
            // sets only status, message, exception and one timestamp, and a null message or
            // exception clears the stored text.
            var stored = _opsRepository.GetDeployment(deployment.DeploymentId);
            stored.Status = status;
            stored.Message = message;
            stored.Exception = exception;
            // Running stamps StartTime; every other status stamps CompletedTime.
            if (status == DeploymentStatus.Running)
            {
                stored.StartTime = DateTime.UtcNow;
            }
            else
            {
                stored.CompletedTime = DateTime.UtcNow;
            }
            _opsRepository.Update(stored);
        }
    }
}
