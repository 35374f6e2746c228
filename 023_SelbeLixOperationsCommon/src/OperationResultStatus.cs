namespace SelbeLix.Operations.Common
{
	/// <summary>
	/// Drives what the agent does next after a step returns.
	/// </summary>
	public enum OperationResultStatus
	{
		Unknown = 0x0,
		WaitingForAsyncCompletion = 50,
		RetryableError = 100,
		CompletedWithSuccess = 200,
		CompletedWithError = 300,
		WaitingForApproval = 400
	}
}
