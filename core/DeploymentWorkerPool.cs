/*
 * Keeps a list of DeploymentWorker instances bounded by a maximum size. StartWorker creates and
 * starts a worker only while there is room. RemoveStoppedWorkers drops workers whose running flag
 * is false, and StopAllWorkers begins stopping every listed worker.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SelbeLix.Operations.Common;
using SelbeLix.Operations.DeploymentService;

internal sealed class DeploymentWorkerPool {
	private readonly Int32 maxWorkers;
	private List<DeploymentWorker> workers = new List<DeploymentWorker>();
	private readonly IOperationsProviderFactory providerFactory;
	private readonly DeploymentOperationsSettings settings;
	private readonly AgentDataService dataService;
	public Object workersLock = new Object();
	public DeploymentWorkerPool(Int32 maxConcurrentDeploymentJobs, AgentDataService dataService, IOperationsProviderFactory operationsProviderFactory, DeploymentOperationsSettings deploymentOperationsSettings) {
		maxWorkers = maxConcurrentDeploymentJobs;
		this.dataService = dataService;
		providerFactory = operationsProviderFactory;
		settings = deploymentOperationsSettings;
	}

	public List<DeploymentWorker> GetWorkers() {
		return workers;
	}

	public void SetWorkers(List<DeploymentWorker> value) {
		workers = value;
	}

	public Int32 GetMaxWorkers() {
		return maxWorkers;
	}

	public Int32 GetWorkerCount() {
		return workers.Count;
	}

	public Boolean HasCapacity() {
		return GetWorkerCount() < GetMaxWorkers();
	}

	/// <summary>
	/// When the pool is full, no worker is created and the deployment is not recorded here.
	/// </summary>
	public void StartWorker(IDeploymentData deployment) {
		if(HasCapacity()) {
			DeploymentWorker item = new DeploymentWorker(dataService, deployment, providerFactory, settings);
			workers.Add(item);
			item.Start();
		}
	}

	public void RemoveWorker(DeploymentWorker job) {
		workers.Remove(job);
	}

	/// <summary>
	/// Candidates are collected first and removed afterwards, because removing inside the foreach
	/// would invalidate its enumerator. Example: if worker A is running and worker B has finished,
	/// only B is removed.
	/// </summary>
	public void RemoveStoppedWorkers() {
		List<DeploymentWorker> list;
		list = new List<DeploymentWorker>();
		foreach(DeploymentWorker job in workers) {
			if(!job.IsStopRequested()) {
				list.Add(job);
			}
		}
		foreach(DeploymentWorker job in list) {
			RemoveWorker(job);
		}
	}

	/// <summary>
	/// Returns one task per worker without awaiting them, so a caller can wait on all of them
	/// together; the workers stay in the list.
	/// </summary>
	public Task[] StopAllWorkers() {
		List<Task> list;
		list = new List<Task>();
		foreach(DeploymentWorker job in workers) {
			Task task = job.StopAsync();
			list.Add(task);
		}
		return list.ToArray();
	}
}
