/*
 * Describes a deployment request: its template JSON, subscription, status, request type, resource
 * group, auto-deploy flag, creator, timestamps and message text.
 */
using System;

namespace SelbeLix.Operations.Common
{
	public interface IDeploymentRequestData
	{
		long Id { get; set; }

		string Name { get; set; }

		string DeploymentTemplateJson { get; set; }

		string SubscriptionId { get; set; }

		string StatusString { get; }

		DeploymentRequestStatus Status { get; set; }

		/// <summary>
		/// Nullable, so a request can carry no type at all.
		/// </summary>
		RequestType? Type { get; set; }

		string TypeString { get; }

		bool IsAutoDeployOnApproval { get; set; }

		long? ResourceGroupId { get; set; }

		string CreatedBy { get; set; }

		DateTime CreatedDateTime { get; set; }

		DateTime? UpdatedDateTime { get; set; }

		string Message { get; set; }

		string MessageDetails { get; set; }
	}
}
