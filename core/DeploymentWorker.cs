/*
 * Runs one deployment on its own thread, executing its operations one at a time. Start launches
 * Run, which moves a queued deployment into execution and marks it in progress, then loops
 * fetching and executing operations. The loop ends when none remain, when one fails, or when Stop
 * marks the shared CompletionState done. The running flag is set for the whole of Run and is what
 * Start refuses on, what WaitForExit polls and what the pool reads through IsStopRequested.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

using SelbeLix.Operations.Common;
using SelbeLix.Operations.DeploymentService;

internal sealed class DeploymentWorker : IDisposable {
	private readonly AgentDataService dataService;
	private readonly IOperationsProviderFactory providerFactory;
	private readonly OperationRunner operationRunner;
	private readonly DeploymentStatusUpdater statusUpdater;
	private readonly CompletionState completionState;
	private Task task;
	private Thread thread;
	private readonly Object syncRoot = new Object();
	private Boolean running;
	private IDeploymentData deployment;
	private IDeploymentRequestData deploymentRequest;
	private DateTime lastUpdate;
	public DeploymentWorker(AgentDataService dataService, IDeploymentData deployment, IOperationsProviderFactory providerFactory, DeploymentOperationsSettings settings) {
		this.dataService = dataService;
		this.providerFactory = providerFactory;
		SetDeployment(deployment);
		completionState = new CompletionState();
		operationRunner = new OperationRunner(this.dataService, this.providerFactory, completionState, settings);
		statusUpdater = new DeploymentStatusUpdater(this.dataService);
		// A zero request id leaves deploymentRequest null here.
		if(GetDeployment().DeploymentRequestId != 0) {
			deploymentRequest = this.dataService.GetDeploymentRequestFromDeployment(this.deployment.DeploymentRequestId);
		}
	}

	public Boolean IsStopRequested() {
		return running;
	}

	private void SetRunning(Boolean value) {
		running = value;
	}

	public IDeploymentData GetDeployment() {
		return deployment;
	}

	public void SetDeployment(IDeploymentData value) {
		deployment = value;
	}

	/// <summary>
	/// Fetches from the data service on every call instead of returning the cached field; callers
	/// use it as a null check before updating the cached deploymentRequest.
	/// </summary>
	public IDeploymentRequestData GetDeploymentRequest() {
		return dataService.GetDeploymentRequestFromDeployment(deployment.DeploymentRequestId);
	}

	public void SetDeploymentRequest(IDeploymentRequestData value) {
		deploymentRequest = value;
	}

	public DateTime GetLastUpdate() {
		return lastUpdate;
	}

	public void SetLastUpdate(DateTime value) {
		lastUpdate = value;
	}

	public DateTime GetLastActivity() {
		return completionState.GetLastActivity();
	}

	/// <summary>
	/// Refuses while the running flag is set, that is, while an earlier Run has not reached its
	/// finally block.
	/// </summary>
	public void Start() {
		if (IsStopRequested()) {
			throw new Exception(Settings.GetString(-1352519903));
		}
		thread = new Thread(Run);
		thread.Start();
	}

	private void Run() {
		OperationInfo operationInfo;
		string result;
		var start = DateTime.UtcNow;
		try {
			SetRunningLocked(true);
			// If queueing the operations fails, the deployment is marked Failed and Run returns;
			// the finally block still clears the running flag.
			if(GetDeployment().Status == DeploymentStatus.Queued) {
				try {
					SetDeployment(dataService.QueueDeploymentOperationsForExecution(deployment.DeploymentId));
				} catch(Exception ex) {
					statusUpdater.SetDeploymentState(this.GetDeployment(), DeploymentStatus.Failed, ex.Message, ex.ToString());
					return;
				}
			}
			GetDeployment().Status = DeploymentStatus.InProgress;
			GetDeployment().StartTime = DateTime.UtcNow;
			// A DataException here marks the state done, so the loop never runs; other exceptions
			// reach the outer handler.
			try {
				dataService.UpdateDeployment(GetDeployment());
				if(this.GetDeploymentRequest() != null) {
					deploymentRequest.Status = DeploymentRequestStatus.InProgress;
					deploymentRequest.UpdatedDateTime = DateTime.UtcNow;
					dataService.UpdateDeploymentRequest(deploymentRequest);
				}
			} catch(DataException) {
				completionState.MarkDone();
			}
			result = null;
			// The loop ends when no operation is left, when an operation ends neither succeeded
			// nor running, or when Stop marks the state done.
			while(!completionState.IsDone()) {
				operationInfo = dataService.FetchNextOperationToExecute(this.GetDeployment().DeploymentId);
				if(operationInfo == null) {
					CompleteDeployment(result);
					completionState.MarkDone();
					break;
				} else {
					SetDeployment(dataService.GetDeployment(GetDeployment().DeploymentId));
					operationRunner.ExecuteDeployment(GetDeployment(), operationInfo);
					// Only the last operation's message is kept. CompleteDeployment uses it as the
					// completion message.
					result = operationInfo.ResultMessage;
					statusUpdater.MergeResultData(GetDeployment(), operationInfo);
					// A Running operation does not end the loop; the next pass fetches again.
					if(!IsSucceeded(operationInfo) && !IsProcessing(operationInfo)) {
						statusUpdater.ApplyOperationStatus(GetDeployment(), operationInfo);
						completionState.MarkDone();
					}
				}
			}
		} catch(Exception ex) {
			// Any unhandled exception ends the run with InternalError on the deployment and, if it
			// was loaded, on its request.
			statusUpdater.SetDeploymentState(GetDeployment(), DeploymentStatus.InternalError, ex.Message, ex.ToString());
			if(deploymentRequest != null) {
				statusUpdater.SetRequestState(deploymentRequest, DeploymentRequestStatus.InternalError, ex.Message, ex.ToString());
			}
		}
		finally {
			// Clearing the flag lets Stop's wait return early, and lets the pool treat this worker
			// as stopped.
			SetRunningLocked(false);
		}
		var duration = DateTime.UtcNow - start;
	}

	/// <summary>
	/// Called once no operation is left to fetch. Example: a count of 0 gives Completed with the
	/// last result or a stored default; a count of 3 gives Failed with a stored prefix followed by
	/// 3.
	/// </summary>
	private void CompleteDeployment(String failureMessage) {
		Int32 count;
		count = dataService.GetNotCompletedOperationsCount(this.GetDeployment().DeploymentId);
		if(count == 0) {
			var message = failureMessage ?? Settings.GetString(-1352519959);
			statusUpdater.SetDeploymentState(this.GetDeployment(), DeploymentStatus.Completed, message, null);
			if(deploymentRequest != null) {
				statusUpdater.SetRequestState(deploymentRequest, DeploymentRequestStatus.Completed, message, null);
			}
		} else {
			var message = Settings.GetString(-1352520057) + count;
			statusUpdater.SetDeploymentState(GetDeployment(), DeploymentStatus.Failed, message, null);
			if(this.GetDeploymentRequest() != null) {
				statusUpdater.SetRequestState(deploymentRequest, DeploymentRequestStatus.Failed, message, null);
			}
		}
	}

	/// <summary>
	/// A Completed operation with any result other than Success is not a success, so it ends the
	/// loop.
	/// </summary>
	private Boolean IsSucceeded(OperationInfo operationInfo) {
		return operationInfo.ExecutionStatus == OperationExecutionStatus.Completed && operationInfo.ResultStatus == OperationResultStatus.Success;
	}

	private Boolean IsProcessing(OperationInfo operationInfo) {
		return operationInfo.ExecutionStatus == OperationExecutionStatus.Running;
	}

	private void SetRunningLocked(Boolean value) {
		lock (syncRoot) {
			SetRunning(value);
		}
	}

	private void WaitForExit(TimeSpan timeout) {
		DateTime start = DateTime.UtcNow;
		// Sleeps at most one second per check. Example: a 30 s timeout sleeps 1 s each time; a 0.5
		// s timeout sleeps 0.5 s once.
		TimeSpan delay = timeout > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : timeout;
		// Returns on timeout or as soon as the running flag is false.
		while(start + timeout > DateTime.UtcNow && IsStopRequested()) {
			Thread.Sleep(delay);
		}
	}

	public Task StopAsync() {
		return Task.Run(new Action(Stop));
	}

	/// <summary>
	/// Marking done makes Run's loop exit before its next fetch. Stop then waits up to 30 seconds
	/// for the running flag before releasing the task and thread references. It returns at once if
	/// the state is already done.
	/// </summary>
	private void Stop() {
		if (completionState.IsDone()) {
			return;
		}
		completionState.MarkDone();
		WaitForExit(TimeSpan.FromSeconds(30.0));
		if(task != null) {
			try {
				task.Dispose();
			} catch(Exception) {
			}
			task = null;
		}
		if(thread != null) {
			try {
				thread.Abort();
			} catch(Exception) {
			}
			thread = null;
		}
	}

	/// <summary>
	/// Does not wait, because the task from StopAsync is discarded.
	/// </summary>
	public void Dispose() {
		StopAsync();
	}
}
