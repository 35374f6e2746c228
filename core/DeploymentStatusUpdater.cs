/*
 * Turns an agent operation's execution and result status into a matching deployment status and
 * deployment request status, then saves both with one shared message through the data service.
 * ApplyOperationStatus picks the pair of statuses and the message. It then calls
 * SetDeploymentState, adds the message to the call log and, when the deployment has a request,
 * loads that request and calls SetRequestState. MergeResultData separately folds an operation's
 * result values into the deployment's input parameters. Both setters stamp the current UTC time
 * before saving.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.DeploymentService;
using System;
using System.Collections.Generic;

internal sealed class DeploymentStatusUpdater
{
	public DeploymentStatusUpdater(AgentDataService service)
	{
		this.service = service;
	}

	public void ApplyOperationStatus(IDeploymentData deployment, OperationInfo task)
	{
		DeploymentStatus deploymentStatus;
		DeploymentRequestStatus requestStatus;
		string message;

		// Each case sets all three values. Pending and Waiting leave the message null, so the
		// deployment's stored message is cleared while it runs.
		switch (task.ExecutionStatus)
		{
			case OperationExecutionStatus.Cancelled:
				deploymentStatus = DeploymentStatus.Completed;
				requestStatus = DeploymentRequestStatus.Cancelled;
				message = String.Format(Settings.GetString(-1352520457));
				break;

			case OperationExecutionStatus.Pausing:
				deploymentStatus = DeploymentStatus.Pausing;
				requestStatus = DeploymentRequestStatus.Pausing;
				message = String.Format(Settings.GetString(-1352520547));
				break;

			case OperationExecutionStatus.Error:
				deploymentStatus = DeploymentStatus.Error;
				requestStatus = DeploymentRequestStatus.Error;
				message = $"Agent service operation '{task.OperationId}:{task.OperationName}' failed execution status";
				break;

			case OperationExecutionStatus.Paused:
				deploymentStatus = DeploymentStatus.Paused;
				requestStatus = DeploymentRequestStatus.Paused;
				message = $"Agent service operation '{task.OperationId}:{task.OperationName}' paused execution status";
				break;

			case OperationExecutionStatus.Completed:
				// A completed operation whose result is CancelledByUser or Error maps to a
				// deployment Error but a request Failed, not a request Error. Any other result
				// counts as a success.
				if (task.ResultStatus == OperationResultStatus.CancelledByUser || task.ResultStatus == OperationResultStatus.Error)
				{
					deploymentStatus = DeploymentStatus.Error;
					requestStatus = DeploymentRequestStatus.Failed;
					message = $"Agent service operation '{task.OperationId}:{task.OperationName}' failed execution status";
				}
				else
				{
					deploymentStatus = DeploymentStatus.Completed;
					requestStatus = DeploymentRequestStatus.Completed;
					message = $"Agent service operation '{task.OperationId}:{task.OperationName}' unknown execution status '{task.ExecutionStatus}' or result status '{task.ResultStatus}'";
				}
				break;

			case OperationExecutionStatus.Pending:
			case OperationExecutionStatus.Waiting:
				deploymentStatus = DeploymentStatus.Running;
				requestStatus = DeploymentRequestStatus.Running;
				message = null;
				break;

			// Execution statuses with no case of their own, such as Timeout, are recorded as
			// Completed for both the deployment and the request.
			default:
				deploymentStatus = DeploymentStatus.Completed;
				requestStatus = DeploymentRequestStatus.Completed;
				message = $"Agent service operation '{task.OperationId}:{task.OperationName}' unknown execution status '{task.ExecutionStatus}'";
				break;
		}

		// The null error argument clears the deployment's Exception field. The deployment is saved
		// before the call log entry is added.
		SetDeploymentState(deployment, deploymentStatus, message, null);
		this.service.AddCallLogData(deployment, message);

		// A request id of zero means the deployment has no request, so nothing else is loaded or
		// updated.
		if (deployment.DeploymentRequestId != 0)
		{
			var dr = this.service.GetDeploymentRequestFromDeployment(deployment.DeploymentRequestId);
			SetRequestState(dr, requestStatus, message, $"Operation result message '{task?.ResultMessage}' and exception '{task?.ResultException}'");
		}
	}

	public void MergeResultData(IDeploymentData session, OperationInfo operation)
	{
		// When ResultData is null, the deployment is neither changed nor saved. The cast throws
		// InvalidCastException if ResultData is not a Dictionary<string, string>.
		if (operation.ResultData != null)
		{
			// The map starts as a copy of the current inputs, and result entries overwrite
			// matching keys. For example, {a:1} merged with {a:2, b:3} gives {a:2, b:3}.
			JsonParameters map = new JsonParameters(session.InputParameters);
			foreach (var entry in (Dictionary<string, string>)operation.ResultData)
			{
				if (map.ContainsKey(entry.Key))
				{
					map[entry.Key] = entry.Value;
				}
				else
				{
					map.Add(entry.Key, entry.Value);
				}
			}

			session.InputParameters = map;
			this.service.UpdateDeployment(session);
		}
	}

	/// <summary>
	/// Update Session Status
	/// Update times
	/// </summary>
	public void SetDeploymentState(IDeploymentData session, DeploymentStatus status, string message, string errorMessage)
	{
		// CompletedTime is stamped on every state change, including Running and Pausing, not only
		// when the deployment finishes.
		session.CompletedTime = DateTime.UtcNow;
		session.Status = status;
		session.Message = message;
		session.Exception = errorMessage;
		this.service.UpdateDeployment(session);
	}

	/// <summary>
	/// Update operations status
	/// Update times
	/// </summary>
	public void SetRequestState(IDeploymentRequestData deploymentRequestData, DeploymentRequestStatus status, string message, string errorMessage)
	{
		// The request is saved right away, so each call costs one write through the data service.
		deploymentRequestData.UpdatedDateTime = DateTime.UtcNow;
		deploymentRequestData.Status = status;
		deploymentRequestData.Message = message;
		deploymentRequestData.MessageDetails = errorMessage;
		this.service.UpdateDeploymentRequest(deploymentRequestData);
	}

	private AgentDataService service;
}
