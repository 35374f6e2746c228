namespace SelbeLix.Operations.Common
{
	/// <summary>
	/// Drives what the agent does next after a step returns. The platform operations name some
	/// results in more than one way; those names share the value of the result they mean.
	/// </summary>
	public enum OperationResultStatus
	{
		Unknown = 0x0,
		WaitingForAsyncCompletion = 50,
		WaitForAsync = WaitingForAsyncCompletion,
		Waiting = WaitingForAsyncCompletion,
		Wait = WaitingForAsyncCompletion,
		RetryableError = 100,
		Retryable = RetryableError,
		FailureRetryable = RetryableError,
		CompletedWithSuccess = 200,
		Success = CompletedWithSuccess,
		CompletedWithError = 300,
		Failed = CompletedWithError,
		Error = CompletedWithError,
		FailureNonRetryable = CompletedWithError,
		WaitingForApproval = 400
	}
}
