/*
 * Tracks how a step is being run: its status, assigned agent, start and end times, and retry
 * count, on top of its result.
 */
using System;

namespace SelbeLix.Operations.Common
{
	public interface IOperationExecutionData : IOperationResult
	{
		OperationExecutionStatus ExecutionStatus { get; set; }

		string ExecutionStatusString { get; }

		string AssignedAgentId { get; set; }

		DateTime StartTime { get; set; }

		DateTime CompletedTime { get; set; }

		int RetryCount { get; set; }
	}
}
