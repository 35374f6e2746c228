/*
 * Joins a step's metadata, execution state and result into one record with child operations.
 */
using System.Collections.Generic;

namespace SelbeLix.Operations.Common
{
	public interface IOperationData : IOperationMetadata, IOperationExecutionData, IOperationResult
	{
		byte[] RowVersion { get; set; }

		IEnumerable<IOperationData> GetChildOperations();
	}
}
