/*
 * Runs one operation outside any deployment queue, using the default operations provider factory,
 * fixed timing settings and a fresh processor state. Results pass through an OpResultUpdater into
 * SingleOperationUpdateDataService, which writes them back onto the caller's OperationInfo instead
 * of a repository.
 */
using System;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Operations.DeploymentService;
using SelbeLix.WAP.VConnect.Common.Operations;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    public class SingleOperationProcessor
    {
        public static void ProcessOp(OperationInfo opToExecute, JsonParameters inputParameters)
        {
            var updateService = new SingleOperationUpdateDataService(opToExecute);
            var opsProviderFactory = new DefaultOperationsProviderFactory();

            // Each TimeSpan is cast to a whole number of seconds, so 30 seconds becomes 30.
            var settings = new TemplateProcessorSettings
            {
                NewTemplatesCheckIntervalSeconds = (long)TimeSpan.FromSeconds(30).TotalSeconds,
                OperationAsyncCheckWaitTimeSeconds = (long)TimeSpan.FromSeconds(30).TotalSeconds,
                OperationExectionTimeoutHours = (long)TimeSpan.FromMinutes(3).TotalSeconds,
                OperationRetryWaitTimeSeconds = (long)TimeSpan.FromSeconds(30).TotalSeconds,
                RetentionPeriodDays = 1
            };

            var state = new TemplatesProcessorState();

            var processor = new OperationProcessor(opsProviderFactory, 
                state, settings, new OpResultUpdater(updateService));


            processor.ProcessOp(opToExecute, inputParameters);
        }
    }

    /// <summary>
    /// Keeps the caller's OperationInfo so each update can be copied onto it, and ProcessOp's
    /// caller then sees the results without any storage.
    /// </summary>
    class SingleOperationUpdateDataService : IAgentOperationDataUpdateService
    {
        private readonly OperationInfo _operation;
        public SingleOperationUpdateDataService(OperationInfo operation)
        {
            this._operation = operation;
        }
        public void UpdateOperation(IOperationData operation)
        {
            // Nothing is copied when the update targets that same object. Otherwise DataMapper
            // copies the update's values onto the kept instance.
            if (operation != _operation)
            {
                DataMapper.Map(operation, _operation);
            }
        }

        public void UpdateOperation(IOperationData opToExecute, DateTime completedTime, OperationExecutionStatus executionStatus, OperationResultStatus resultStatus, string message, string exception, string asyncState, double percentComplete, JsonParameters output, int retryCount = 0)
        {
            // The shared static helper sets the fields, and the values are then mirrored onto the
            // kept instance, without any repository.
            AgentDataService.UpdateOperationData(opToExecute, completedTime, executionStatus, resultStatus, message, exception, asyncState, percentComplete, output, retryCount);
            UpdateOperation(opToExecute);
        }

        public void UpdateOperation(IOperationData opToExecute, OperationExecutionStatus execStatus, OperationResult result, bool isUpdateDb = true)
        {
            // A null result leaves the operation unchanged, and isUpdateDb has no effect in this
            // class.
            if (result != null)
            {
                UpdateOperation(opToExecute, result.ResultTimestamp, execStatus, result.ResultStatus, result.ResultMessage, result.ResultException, result.AsyncState, result.PercentComplete, result.ResultData);
            }

        }
    }
}
