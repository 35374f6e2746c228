/*
 * Storage contract for deployments, their operations and deployment requests. Writes take the data
 * interfaces, while most reads return DeploymentInfo or OperationInfo. Queries take expression
 * filters over IDeploymentData or IOperationData. Two fetch methods hand out work by agent id, and
 * the purge methods take a retention period.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.WindowsAzure.Management.Models;

namespace SelbeLix.Operations.Common
{
	public interface IOperationsRepository
	{
		void RetryDeployment(long id);

		OperationInfo Add(IOperationData operationInfo);

		void AddOperations(IEnumerable<IOperationData> operations);

		/// <summary>
		/// Takes a deployment id with its operations and returns the deployment's data.
		/// </summary>
		IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId, IEnumerable<IOperationData> operations);

		void Update(IOperationData operationInfo);

		DeploymentInfo Add(IDeploymentData deploymentInfo);

		void Update(IDeploymentData deploymentInfo);

		void UpdateDeploymentRequest(IDeploymentRequestData deploymentRequestInfo);

		void UpdateDeploymentRequestStatus(IDeploymentRequestData deploymentRequestInfo);

		DeploymentInfo GetDeployment(long deploymentId);

		IEnumerable<OperationInfo> GetDeploymentOperations(long deploymentId);

		OperationInfo GetOperation(long operationId);

		/// <summary>
		/// Looks up the parent of the step with the given id.
		/// </summary>
		OperationInfo GetParentOperation(long operationId);

		int GetDeploymentsCount(Expression<Func<IDeploymentData, bool>> filter);

		IEnumerable<DeploymentInfo> GetDeployments(Expression<Func<IDeploymentData, bool>> filter);

		/// <summary>
		/// skip and take may be null, and sortProperty names the sort property as a string.
		/// </summary>
		QueryResult<IDeploymentData> GetDeploymentsWithSortAndFilter(Expression<Func<IDeploymentData, bool>> filter, string sortProperty, int? skip, int? take);

		QueryResult<IDeploymentData> GetAllDeploymentsWithSortAndFilter(Expression<Func<IDeploymentData, bool>> filter);

		int GetOperationsCount(Expression<Func<IOperationData, bool>> filter);

		IEnumerable<OperationInfo> GetOperations(Expression<Func<IOperationData, bool>> filter);

		DeploymentInfo FetchDeploymentForExecution(string agentId);

		IDeploymentRequestData GetDeploymentRequest(long deploymentRequestId);

		/// <summary>
		/// Takes both the agent id and the deployment whose next step is wanted.
		/// </summary>
		OperationInfo FetchNextOperationToExecute(string agentId, long deploymentId);

		void PurgeDeployments(long retentionPeriod);

		void PurgeCallLogs(long retentionPeriod);

		void AddCallLogData(IDeploymentData data, string message);
	}
}
