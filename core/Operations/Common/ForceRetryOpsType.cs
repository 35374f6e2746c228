/*
 * Names two scopes for a forced retry: every step, or current onward.
 */
namespace SelbeLix.Operations.Common
{
	public enum ForceRetryOpsType
	{
		AllSteps = 10,
		CurrentAndSubsequentSteps = 20
	}
}
