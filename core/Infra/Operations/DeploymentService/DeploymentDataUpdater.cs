/*
 * Turns an operation's outcome into a deployment status and message, and merges the operation's
 * result data into the deployment's input parameters, saving each change through the
 * AgentDataService passed to the constructor. UpdateFromOpInfo picks a status and message from the
 * operation's execution and result status, then hands off to UpdateStatusWithMessage, which stamps
 * the time, sets the fields and saves. UpdateDeploymentParamsFromOpResult saves only when the
 * operation has result data.
 */
namespace SelbeLix.Infra.Operations.DeploymentService
{
    using SelbeLix.Infra.Common.PowerShell;
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.DomainModel;
    using System;

    internal class DeploymentDataUpdater
    {
        private AgentDataService _dataService;
        public DeploymentDataUpdater(AgentDataService _dataService)
        {
            this._dataService = _dataService;
        }

        public void UpdateFromOpInfo(IDeploymentData dd, OperationInfo opInfo)
        {
            // Paused is only the starting value, because every branch of the switch below assigns
            // its own status.
            OperationExecutionStatus execStatus = OperationExecutionStatus.Paused;
            string message = null;
            switch (opInfo.ExecutionStatus)
            {
                case OperationExecutionStatus.Canceled:
                    execStatus = OperationExecutionStatus.Canceled;
                    message = string.Format("Deployment canceled by user");
                    break;
                case OperationExecutionStatus.Stopped:
                    execStatus = OperationExecutionStatus.Stopped;
                    message = string.Format("Deployment Stopped. Operation {0}-{1} resulted in error.", opInfo.OperationId, opInfo.OperationName);
                    break;
                case OperationExecutionStatus.Timeout:
                    execStatus = OperationExecutionStatus.Timeout;
                    message = string.Format("Deployment Stopped. Operation {0}-{1} timedout.", opInfo.OperationId, opInfo.OperationName);
                    break;
                case OperationExecutionStatus.Completed:
                    // A Completed operation whose result is Error or Timedout stops the
                    // deployment; any other result status that reaches this method pauses it, and
                    // both values appear in the message.
                    if (opInfo.ResultStatus == OperationResultStatus.Error ||
                        opInfo.ResultStatus == OperationResultStatus.Timedout)
                    {
                        execStatus = OperationExecutionStatus.Stopped;
                        message = string.Format("Deployment Stopped. Operation {0}-{1} resulted in error.", opInfo.OperationId, opInfo.OperationName);
                    }
                    else
                    {
                        execStatus = OperationExecutionStatus.Paused;
                        message = string.Format("Deployment Paused. Operation {0}-{1} resulted in unsuccessful status.\nOperation Status: {2}, Result Status: {3}", opInfo.OperationId, opInfo.OperationName, opInfo.ExecutionStatus, opInfo.ResultStatus);
                    }
                    break;
                // Running and InProgress both keep the deployment Running with a null message,
                // which clears any earlier message on the deployment.
                case OperationExecutionStatus.Running:
                case OperationExecutionStatus.InProgress:
                    execStatus = OperationExecutionStatus.Running;
                    message = null;
                    break;
                // Any other execution status pauses the deployment with a message that shows that
                // status.
                default:
                    execStatus = OperationExecutionStatus.Paused;
                    message = string.Format("Deployment Paused. Operation {0}-{1} resulted in unsuccessful status.\nOperation Status: {2}", opInfo.OperationId, opInfo.OperationName, opInfo.ExecutionStatus);
                    break;
            }

            this.UpdateStatusWithMessage(dd, execStatus, message);
        }


        public void UpdateDeploymentParamsFromOpResult(IDeploymentData dd, OperationInfo opInfo) 
        {
            if (opInfo.ResultData != null)
            {
                // Result keys overwrite matching deployment keys and new keys are added, with each
                // value passed through InputTextSanitizer; for example, parameters {a:1} with
                // result {a:2, b:3} become {a:2, b:3} after sanitizing.
                JsonParameters deploymentParams = new JsonParameters(dd.InputParameters);
                foreach (var item in opInfo.ResultData)
                {
                    if (deploymentParams.ContainsKey(item.Key))
                        deploymentParams[item.Key] = InputTextSanitizer.GetSanitizedText(item.Value);
                    else
                        deploymentParams.Add(item.Key, InputTextSanitizer.GetSanitizedText(item.Value));
                }

                // The merged set replaces the deployment's parameters and is saved, so values
                // output by this operation are visible to later readers of the deployment.
                dd.InputParameters = deploymentParams;
                this._dataService.UpdateDeployment(dd);
            }
        }

        public void UpdateStatusWithMessage(IDeploymentData dd, OperationExecutionStatus status, string message, string exception = null)
        {
            // CompletedTime is reset to the current UTC time on every call, even when the status
            // is Running.
            dd.CompletedTime = DateTime.UtcNow;
            dd.Status = status;
            dd.Message = message;
            // Exception defaults to null, so a caller that leaves it out clears any exception
            // stored earlier.
            dd.Exception = exception;
            this._dataService.UpdateDeployment(dd);
        }
    }
}
