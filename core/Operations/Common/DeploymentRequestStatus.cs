namespace SelbeLix.Operations.Common
{
	/// <summary>
	/// Numeric values are not in workflow order, so persisted values must stay fixed and statuses
	/// cannot be compared by magnitude.
	/// </summary>
	public enum DeploymentRequestStatus
	{
		WaitingForApproval = 0x0,
		Approved = 100,
		Denied = 200,
		Rejected = 220,
		CanceledByTimeout = 210,
		Deploying = 300,
		Retry = 50,
		Paused = 400,
		DeployedSuccessfully = 500,
		DeploymentFailed = 60,
		DeploymentFailedWithError = 70,
		Closed = 700,
		// The approval request of a deployment request could not be created.
		RequestError = 80,
		// Replaced by a newer request for the same deployment; such requests are no longer listed.
		Superseded = 800
	}
}
