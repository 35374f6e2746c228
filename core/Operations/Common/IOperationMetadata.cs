/*
 * Static description of one deployment step: its parent and order, the provider that runs it, its
 * inputs, timeout, retry limit and skip flag.
 */
using System;

namespace SelbeLix.Operations.Common
{
	public interface IOperationMetadata
	{
		long DeploymentId { get; set; }

		long OperationId { get; set; }

		/// <summary>
		/// Nullable, so a step may have no parent operation.
		/// </summary>
		long? ParentOperationId { get; set; }

		string OperationName { get; set; }

		string OperationLabel { get; set; }

		string OperationDesc { get; set; }

		int Order { get; set; }

		string OperationProviderName { get; set; }

		JsonParameters InputParameters { get; set; }

		int TimeoutSeconds { get; set; }

		int MaxRetryAttempts { get; set; }

		DateTime CreatedOn { get; set; }

		bool IsSkip { get; set; }
	}
}
