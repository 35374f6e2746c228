/*
 * Execute runs a step; GetAsyncResult takes an async state string to fetch a later result.
 */
namespace SelbeLix.Operations.Common
{
	public interface IOperation
	{
		JsonParameters InputParameters { get; set; }

		OperationResult Execute();

		OperationResult GetAsyncResult(string asyncState);
	}
}
