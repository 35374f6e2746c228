/*
 * Describes one deployment record: its name, owner, target resource, operation template JSON,
 * status with message and exception text, input parameters, and created, start and completion
 * times. It also holds the agent it is assigned to, the request it came from and a row version.
 */
using System;

namespace SelbeLix.Operations.Common
{
	public interface IDeploymentData
	{
		/// <summary>
		/// The same long key that IOperationMetadata.DeploymentId and the repository's deployment
		/// lookups take.
		/// </summary>
		long DeploymentId { get; set; }

		string DeploymentName { get; set; }

		string OwnerId { get; set; }

		string OwnerEmailId { get; set; }

		string ResourceType { get; set; }

		string ResourceId { get; set; }

		string ResourceName { get; set; }

		string OperationTemplateJson { get; set; }

		string StatusString { get; }

		DeploymentStatus Status { get; set; }

		bool IsSecureParamsEncrypted { get; set; }

		string Message { get; set; }

		string Exception { get; set; }

		JsonParameters InputParameters { get; set; }

		DateTime CreatedOn { get; set; }

		DateTime StartTime { get; set; }

		DateTime CompletedTime { get; set; }

		string AssignedAgentId { get; set; }

		long DeploymentRequestId { get; set; }

		byte[] RowVersion { get; set; }
	}
}
