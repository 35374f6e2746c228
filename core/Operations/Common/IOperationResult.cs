/*
 * Holds what a step reported: status, message, exception text, output data, progress, timestamp,
 * host output, and an async state string.
 */
namespace SelbeLix.Operations.Common
{
	public interface IOperationResult
	{
		string AsyncState { get; set; }

		string ResultException { get; set; }

		string ResultMessage { get; set; }

		JsonParameters ResultData { get; set; }

		double PercentComplete { get; set; }

		OperationResultStatus ResultStatus { get; set; }

		System.DateTime ResultTimestamp { get; set; }

		string HostOutput { get; set; }
	}
}
