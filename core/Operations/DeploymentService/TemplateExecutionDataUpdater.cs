/*
 * Sets a deployment's status, message and parameters from the outcome of one operation, saving
 * each change through AgentDataService. UpdateFromOpInfo maps the operation's execution and result
 * status to a deployment status and message. UpdateDeploymentParamsFromOpResult merges the
 * operation's output into the deployment's input parameters. UpdateStatusWithMessage stamps the
 * deployment with the time and saves it.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Common.PowerShell;
using System;

namespace SelbeLix.Operations.DeploymentService
{
    class TemplateExecutionDataUpdater
    {
        private AgentDataService _dataService;

        public TemplateExecutionDataUpdater(AgentDataService _dataService)
        {
            
            this._dataService = _dataService;

        }

        public void UpdateFromOpInfo(IDeploymentData dd, OperationInfo opInfo)
        {
            OperationExecutionStatus newStatus;
            string deploymentMessage;
            // Error, timeout and user cancellation carry over directly. Running and Retry keep the
            // deployment Running with no message, and any other status pauses it.
            switch (opInfo.ExecutionStatus)
            {
                case OperationExecutionStatus.CanceledByUser:
                    newStatus = OperationExecutionStatus.CanceledByUser;
                    deploymentMessage = string.Format("Deployment canceled by user");
                    break;
                case OperationExecutionStatus.Error:
                    newStatus = OperationExecutionStatus.Error;
                    deploymentMessage = string.Format("Deployment Stopped. Operation {0}-{1} resulted in error.", opInfo.OperationId, opInfo.OperationName);
                    break;
                case OperationExecutionStatus.CanceledByTimeout:
                    newStatus = OperationExecutionStatus.CanceledByTimeout;
                    deploymentMessage = string.Format("Deployment Stopped. Operation {0}-{1} timedout.", opInfo.OperationId, opInfo.OperationName);
                    break;
                case OperationExecutionStatus.Completed:
                    // A Completed operation whose result is RetryableError or CompletedWithError
                    // stops the deployment as Error. Any other result status pauses it, with a
                    // message naming both statuses.
                    if(opInfo.ResultStatus == OperationResultStatus.RetryableError || opInfo.ResultStatus == OperationResultStatus.CompletedWithError)
                    {
                        newStatus = OperationExecutionStatus.Error;
                        deploymentMessage = string.Format("Deployment Stopped. Operation {0}-{1} resulted in error.", opInfo.OperationId, opInfo.OperationName);
                    }
                    else
                    {
                        newStatus = OperationExecutionStatus.Paused;
                        deploymentMessage = string.Format("Deployment Paused. Operation {0}-{1} resulted in unsuccessful status.\nOperation Status: {2}, Result Status: {3}", opInfo.OperationId, opInfo.OperationName, opInfo.ExecutionStatus, opInfo.ResultStatus);

                    }
                    break;
               
                case OperationExecutionStatus.Running:
                case OperationExecutionStatus.Retry:
                    newStatus = OperationExecutionStatus.Running;
                    deploymentMessage = null;
                    break;
                default:
                    // Covers states such as Created, Queued or Assigned, and any other value not
                    // listed above.
                    newStatus = OperationExecutionStatus.Paused;
                    deploymentMessage = string.Format("Deployment Paused. Operation {0}-{1} resulted in unsuccessful status.\nOperation Status: {2}", opInfo.OperationId, opInfo.OperationName, opInfo.ExecutionStatus);
                    break;

            }

            this.UpdateStatusWithMessage(dd, newStatus, deploymentMessage);
        }

        public void UpdateDeploymentParamsFromOpResult(IDeploymentData dd,OperationInfo opInfo)
        {
            // When there is no result data, nothing is changed or saved.
            if (opInfo.ResultData != null)
            {
                var ddParams = new JsonParameters(dd.InputParameters);
                foreach (var entry in opInfo.ResultData)
                {
                    // Each output entry overwrites the parameter with the same key or is added as
                    // a new one, after InputTextSanitizer processes its value. For example, output
                    // vmName=x replaces an existing vmName.
                    if (ddParams.ContainsKey(entry.Key))
                    {
                        ddParams[entry.Key] =  InputTextSanitizer.GetSanitizedText(entry.Value);
                    }
                    else
                    {
                        ddParams.Add(entry.Key, InputTextSanitizer.GetSanitizedText(entry.Value));
                    }
                }
                dd.InputParameters = ddParams;

                // Saved only when result data was merged.
                _dataService.UpdateDeployment(dd);
            }
        }

        public void UpdateStatusWithMessage(IDeploymentData dd, OperationExecutionStatus status, string message, string exception = null)
        {

            // CompletedTime gets the current UTC time on every status change, a change back to
            // Running included.
            dd.CompletedTime = DateTime.UtcNow;

            dd.Status = status;
            dd.Message = message;
            // Always overwritten, so a call without an exception sets it to null and clears any
            // earlier exception text.
            dd.Exception = exception;

            _dataService.UpdateDeployment(dd);
        }

    }
}
