/*
 * Drives one operation by polling until it completes, times out or is cancelled. On each pass it
 * checks the elapsed time and the retry limit, copies deployment inputs into the operation, runs
 * the operation through OperationExecutor, and lets OperationRetryHandler decide whether it has
 * completed. While the operation is not done, it sleeps for the check interval or for a squared
 * back-off. The loop, the sleep and a Failed result all share one CompletionState: marking it done
 * stops both waiting and looping. A completed operation updates its chain of parents in turn.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.DeploymentService;
using SelbeLix.WAP.Common.VConnect;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class OperationRunner
{
	public OperationRunner(AgentDataService service, IOperationsProviderFactory operationsProviderFactory, CompletionState cancelToken, DeploymentOperationsSettings settings)
	{
		this.service = service;
		this.operationController = new OperationExecutor(operationsProviderFactory);
		this.operationDataController = new OperationRetryHandler(service);
		this.cancelToken = cancelToken;

		// The wait and timeout settings are converted once here. The timeout setting is in decimal
		// hours and is converted to double for TimeSpan.
		this.operationCheckWaitTime = TimeSpan.FromSeconds(settings.OperationAsyncCheckWaitTimeSeconds);
		this.operationRetryWaitTime = TimeSpan.FromSeconds(settings.OperationRetryWaitTimeSeconds);
		this.operationExecTimeout = TimeSpan.FromHours(Decimal.ToDouble(settings.OperationExectionTimeoutHours));
	}

	public void ExecuteDeployment(IDeploymentData deployment, IOperationData operation)
	{
		this.cancelToken.Touch();

		bool operationCompleted = false;
		bool operationTimeout = false;
		bool isError = false;
		bool isRetry = false;
		string errMessage = String.Empty;
		string errException = null;

		DateTime timerStart = DateTime.UtcNow;

		try
		{
			// The loop ends on completion, when the token is done, or when the result's execution
			// status is Timeout. The elapsed-time check exits through break with a message.
			while (!operationCompleted && !this.cancelToken.IsDone() && !operationTimeout)
			{
				this.cancelToken.Touch();

				double operationTimeoutSec;
				if (IsTimeout(operation, timerStart, out operationTimeoutSec))
				{
					errMessage = "Operation past timeout limit " + TimeSpan.FromSeconds(operationTimeoutSec);
					break;
				}

				// Once retries are exhausted, the method returns at once and skips the error and
				// retry handling after the loop.
				if (this.operationDataController.FailIfRetriesExhausted(operation))
				{
					return;
				}

				if (operation.InputParameters == null)
				{
					operation.InputParameters = new JsonParameters();
				}

				// Deployment inputs are added for keys the operation lacks. A key the operation
				// already has is written under its lower-cased form.
				if (deployment.InputParameters != null)
				{
					foreach (var parm in (Dictionary<string, string>)deployment.InputParameters)
					{
						if (!operation.InputParameters.ContainsKey(parm.Key))
						{
							operation.InputParameters.Add(parm.Key, parm.Value);
						}
						else
						{
							operation.InputParameters[parm.Key.ToLower()] = parm.Value;
						}
					}
				}

				var result = this.operationController.ExecuteOperation(operation);

				// There was a error on the agent but not the DeploymentService. We need to send an error to the parent
				if (result.ResultStatus == OperationResultStatus.Failed)
				{
					isRetry = true;
					this.cancelToken.MarkDone();
				}

				operationCompleted = this.operationDataController.ProcessResult(operation, result);
				operationTimeout = result.ExecutionStatus == OperationExecutionStatus.Timeout;

				if (!operationCompleted && !operationTimeout)
				{
					this.cancelToken.Touch();

					// Check if we need an extended wait time due a to a failure (RetryCount > 0)
					TimeSpan checkTime = this.operationCheckWaitTime;
					if (operation.ExecutionStatus == OperationExecutionStatus.Waiting)
					{
						// Calculate back off time
						TimeSpan backOffTime = TimeSpan.FromSeconds(this.operationRetryWaitTime.TotalSeconds * operation.RetryCount * operation.RetryCount);
						if (backOffTime > TimeSpan.FromMinutes(30))
						{
							backOffTime = TimeSpan.FromMinutes(30);
						}

						this.operationDataController.CheckTimeout(operation, backOffTime);
						checkTime = backOffTime;
					}

					AsyncSleep(checkTime);
				}

				if (operationCompleted && operation.ParentOperationId.GetValueOrDefault() > 0)
				{
					UpdateParentOperation(operation, result, null);
				}
			}
		}
		catch (AggregateException ex)
		{
			isError = true;
			var flattend = ex.Flatten();
			if (flattend.InnerExceptions != null)
			{
				// The flattened inner messages are appended to errMessage, and then the outer
				// message is appended, with no separators.
				errMessage = flattend.InnerExceptions.Aggregate(errMessage, (x, y) => x + y.Message);
			}

			errMessage = errMessage + ex.Message;
			errException = ex.ToString();
		}
		catch (System.Threading.ThreadAbortException)
		{
			return;
		}
		catch (Exception ex)
		{
			isError = true;
			errMessage = ex.Message;
			errException = ex.ToString();
		}

		// Update operation as an error
		if (!operationCompleted && !isRetry && !operationTimeout)
		{
			if (isError)
			{
				var resulted = OperationResult.GetCompletedWithError(errMessage, errException);
				operation.ResultStatus = OperationResultStatus.Error;
				operation.ResultMessage = errMessage;
				operation.ResultException = errException;

				this.operationDataController.ProcessResult(operation, resulted);
				if (operation.ParentOperationId.GetValueOrDefault() > 0)
				{
					UpdateParentOperation(operation, resulted, null);
				}
			}
			else
			{
				this.operationDataController.SetRetryMessage(operation, errMessage, errException);
			}
		}
	}

	private bool IsTimeout(IOperationData operation, DateTime startTime, out double opTimeoutSec)
	{
		// A TimeoutSeconds of zero or less falls back to the configured hours, so 0 with a 2 h
		// setting gives 7200 s. The time is measured from the start of ExecuteDeployment, not from
		// the start of each attempt.
		opTimeoutSec = (operation.TimeoutSeconds <= 0) ? this.operationExecTimeout.TotalSeconds : operation.TimeoutSeconds;

		return startTime + TimeSpan.FromSeconds(opTimeoutSec) < DateTime.UtcNow;
	}

	private void AsyncSleep(TimeSpan duration)
	{
		var startTime = DateTime.UtcNow;

		// The sleep runs in slices of at most one second, so marking the token done ends the wait
		// within about a second. A 90 s wait takes about 90 slices.
		var chunkTime = duration > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : duration;
		while (startTime + duration > DateTime.UtcNow && !this.cancelToken.IsDone())
		{
			System.Threading.Thread.Sleep(chunkTime);
		}
	}

	private void UpdateParentOperation(IOperationData operation, OperationResult childResult, HashSet<long> parents)
	{
		// The parents set holds the ids already updated, and meeting one of them again throws to
		// break a cycle. The first call passes null.
		if (parents != null && parents.Contains(operation.ParentOperationId.Value))
		{
			throw new Exception("Failed to update parent operations due to a child-parent forloop");
		}

		var parentOP = this.service.FetchParentOperation(operation.ParentOperationId.Value);
		if (parentOP != null)
		{
			// Has the operation failed?
			if (operation.ExecutionStatus == OperationExecutionStatus.Error || operation.ExecutionStatus == OperationExecutionStatus.Cancelled)
			{
				// When the child ended in Error or Cancelled, its own result is handed straight to
				// the parent.
				this.operationDataController.ProcessResult(parentOP, childResult);
			}
			else
			{
				// Get the childOperation count and have they all completed?
				int? completedChildOps = parentOP.ChildOperations?.Where(x => x.ExecutionStatus == OperationExecutionStatus.Completed).Count();
				int? totalChildOps = parentOP.ChildOperations?.Count();

				// If ChildOperations is null, both counts are null and therefore equal, so the
				// parent is marked completed. Otherwise the progress step is a percentage, so 3 of
				// 4 children completed gives 75.
				if (completedChildOps == totalChildOps)
				{
					this.operationDataController.ProcessResult(parentOP, OperationResult.GetSuccess("Completed"));
				}
				else
				{
					int step = (totalChildOps > 0) ? completedChildOps.Value * 100 / totalChildOps.Value : 0;
					this.operationDataController.ProcessResult(parentOP, OperationResult.GetWaitingExecutionStatus("Children started but not completed", null, step));
				}
			}

			if (parentOP.ParentOperationId.GetValueOrDefault() > 0)
			{
				if (parents == null)
				{
					parents = new HashSet<long>();
				}
				parents.Add(parentOP.OperationId);

				// The original child result is passed up the chain, while the next level tests the
				// status of parentOP.
				UpdateParentOperation(parentOP, childResult, parents);
			}
		}
	}

	private readonly AgentDataService service;
	private readonly OperationExecutor operationController;
	private readonly OperationRetryHandler operationDataController;
	private readonly CompletionState cancelToken;
	private readonly TimeSpan operationCheckWaitTime;
	private TimeSpan operationRetryWaitTime;
	private TimeSpan operationExecTimeout;
}
