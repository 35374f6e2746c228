namespace SelbeLix.Operations.Common
{
	public enum RequestType
	{
		/// <summary>
		/// Zero, so it is the value of an uninitialized RequestType.
		/// </summary>
		None = 0,
		DeploymentRequest = 100,
		ServiceRequest = 200,
		WorkFlowOperationRequest = 300,
		DiscoveryRequest = 400,
		MigrationRequest = 500,
		AssessmentRequest = 600,
		// Blueprint requests carry a whole deployment.
		BlueprintDeploy = 700,
		BlueprintAssemble = 800,
		BlueprintPublish = 900
	}
}
