/*
 * OperationProcessor drives one operation through repeated passes: each pass creates it afresh
 * from its provider and either executes it or polls its async state. Every outcome is reported
 * through OpResultUpdater, which flattens an OperationResult into the update service's
 * ten-argument call. The shared TemplatesProcessorState supplies the stop flag, which is checked
 * before each pass and during waits, and it receives a heartbeat on every pass.
 */
using System;
using System.Threading;
using SelbeLix.Infra.Operations.Common.DomainModel;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    /// <summary>
    /// Writes each result of an operation through the update service.
    /// </summary>
    public class OpResultUpdater
    {
        private readonly IAgentOperationDataUpdateService _updateService;

        public OpResultUpdater(IAgentOperationDataUpdateService updateService)
        {
            _updateService = updateService;
        }

        public void Update(IOperationData operation, OperationExecutionStatus status, OperationResult result, int retryCount = 0)
        {
            // The result's own timestamp is passed as the completed-time argument; calls that omit
            // retryCount send 0.
            _updateService.UpdateOperation(operation, result.ResultTimestamp, status, result.ResultStatus, result.ResultMessage,
                result.ResultException, result.AsyncState, result.PercentComplete, result.ResultData, retryCount);
        }
    }

    /// <summary>
    /// Runs one operation to an end state: executes it, polls it while it works asynchronously, and
    /// retries it after a retryable error until its attempts are used up or its time runs out.
    /// </summary>
    public class OperationProcessor
    {
        private readonly IOperationsProviderFactory _operationsProviderFactory;
        private readonly TemplatesProcessorState _state;
        private readonly TemplateProcessorSettings _settings;
        private readonly OpResultUpdater _resultUpdater;

        public OperationProcessor(IOperationsProviderFactory operationsProviderFactory, TemplatesProcessorState state, TemplateProcessorSettings settings, OpResultUpdater resultUpdater)
        {
            _operationsProviderFactory = operationsProviderFactory;
            _state = state;
            _settings = settings;
            _resultUpdater = resultUpdater;
        }

        public void ProcessOp(OperationInfo op, JsonParameters inputParameters)
        {
            // A null bag is replaced so the merge and the provider always get an object; caller
            // values are then applied after the operation's own, one AddOrUpdate per key.
            if (op.InputParameters == null)
            {
                op.InputParameters = new JsonParameters();
            }

            if (inputParameters != null)
            {
                foreach (var p in inputParameters)
                {
                    op.InputParameters.AddOrUpdate(p.Key, p.Value);
                }
            }

            // A skipped operation is marked Completed with a success result before any timer
            // starts and without creating a provider.
            if (op.IsSkip)
            {
                _resultUpdater.Update(op, OperationExecutionStatus.Completed, OperationResult.GetSuccess("Skipped"));
                return;
            }

            // A TimeoutSeconds of 0 or less falls back to the hours setting, so 0.5 hours gives 30
            // minutes. The limit is checked only between passes, so a long Execute call is not cut
            // off while it runs.
            var timeout = op.TimeoutSeconds > 0 ? TimeSpan.FromSeconds(op.TimeoutSeconds) : TimeSpan.FromHours((double)_settings.OperationExectionTimeoutHours);
            var start = DateTime.UtcNow;
            // If the stop flag is set, the method returns without a final update, leaving whatever
            // status was last written, such as Running or Retry.
            while (!_state.IsStopped)
            {
                _state.UpdateHeartBeat();
                if (DateTime.UtcNow - start > timeout)
                {
                    _resultUpdater.Update(op, OperationExecutionStatus.CanceledByTimeout, OperationResult.GetCompletedWithError("Operation past timeout limit " + timeout));
                    return;
                }

                OperationResult result;
                try
                {
                    var operation = _operationsProviderFactory.GetOperationProvider(op.OperationProviderName).Create(op.OperationName, op.InputParameters);
                    // A step that answered CompletedAsync is polled with the state it returned.
                    result = (op.ResultStatus == OperationResultStatus.CompletedAsync && op.AsyncState != null)
                        ? operation.GetAsyncResult(op.AsyncState)
                        : operation.Execute();
                }
                catch (Exception ex)
                {
                    // Any failure to create or run the operation counts as retryable, not as a
                    // final error.
                    result = OperationResult.GetRetryableError(ex.Message, ex.ToString());
                }

                // Unknown, the status of a new OperationResult whose status was never set, takes
                // the default branch and is retried like RetryableError.
                switch (result.ResultStatus)
                {
                    case OperationResultStatus.CompletedWithSuccess:
                    case OperationResultStatus.CompletedWithError:
                        _resultUpdater.Update(op, OperationExecutionStatus.Completed, result);
                        return;
                    // The next pass polls only if op itself shows CompletedAsync with a non-null
                    // AsyncState; this method does not set those fields but passes them to the
                    // update service.
                    case OperationResultStatus.CompletedAsync:
                        _resultUpdater.Update(op, OperationExecutionStatus.Running, result);
                        Sleep(_settings.OperationAsyncCheckWaitTimeSeconds);
                        break;
                    default:
                        // op.RetryCount is read here, not incremented; the new count goes to the
                        // update service as op.RetryCount + 1.
                        if (op.RetryCount >= op.MaxRetryAttempts)
                        {
                            _resultUpdater.Update(op, OperationExecutionStatus.Completed, result);
                            return;
                        }
                        _resultUpdater.Update(op, OperationExecutionStatus.Retry, result, op.RetryCount + 1);
                        // The pause grows with RetryCount: with a 30-second setting and RetryCount
                        // 2 the wait is 60 seconds, and at RetryCount 0 there is no wait.
                        Sleep(_settings.OperationRetryWaitTimeSeconds * op.RetryCount);
                        break;
                }
            }
        }

        /// <summary>
        /// Sleeps in steps of at most a second, so a stop cuts the wait short.
        /// </summary>
        private void Sleep(long seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until && !_state.IsStopped)
            {
                // Each step lasts between 1 ms and 1 s; with 2.5 seconds left the steps are 1000,
                // 1000 and 500 ms.
                Thread.Sleep(TimeSpan.FromMilliseconds(Math.Min(1000, Math.Max(1, (until - DateTime.UtcNow).TotalMilliseconds))));
            }
        }
    }
}
