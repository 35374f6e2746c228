/*
 * Lists the states a deployment can be in, each as a fixed numeric code.
 */
namespace SelbeLix.Operations.Common
{
	public enum DeploymentStatus
	{
		Created = 0x0,
		Assigned = 10,
		Queued = 20,
		Running = 30,
		/// <summary>
		/// Shares the value of Running, so the two compare equal.
		/// </summary>
		InProgress = Running,
		Retry = 50,
		Paused = 100,
		CanceledByUser = 200,
		CanceledByTimeout = 210,
		Error = 400,
		Failed = 410,
		RolledBack = 420,
		Completed = 500,
		Succeeded = 510
	}
}
