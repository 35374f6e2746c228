/*
 * Lists a step's run states; declaration order differs from value order, since Waiting is 300.
 */
namespace SelbeLix.Operations.Common
{
	public enum OperationExecutionStatus
	{
		Created = 0x0,
		Assigned = 10,
		Queued = 20,
		Running = 30,
		Retry = 50,
		Paused = 100,
		CanceledByUser = 200,
		CanceledByTimeout = 210,
		Error = 400,
		Waiting = 300,
		Completed = 500
	}
}
