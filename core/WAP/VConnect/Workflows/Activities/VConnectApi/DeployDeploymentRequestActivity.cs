namespace SelbeLix.WAP.VConnect.Workflows.Activities.VConnectApi
{
    using System.Activities;

    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.Workflows.Activities.Providers;

    /// <summary>
    /// This activity attempts to trigger a deployment using the last specified deployment request parameters for the deployment request with the given ID, and return the resulting status.
    /// </summary>
    public sealed class DeployDeploymentRequestActivity : CodeActivity<DeploymentInfoOut>
    {
        /// <summary>
        /// Gets or sets the ID of the deployment request for which to trigger a deployment.
        /// </summary>
        [RequiredArgument]
        public InArgument<long> DeploymentRequestId { get; set; }


        /// <summary>
        /// Gets or sets the name of the connection that the Workflow Service uses from the connection list stored in the SelbeLix API Connections file of the Workflow Service instance.
        /// </summary>
        public InArgument<string> VConnectApiConnectionName { get; set; }


        /// <summary>
        /// When implemented in a derived class, performs the execution of the activity.
        /// </summary>
        /// <param name="context">The execution context under which the activity executes.</param>
        /// <returns>The <see cref="DeploymentInfoOut"/>.</returns>
        protected override DeploymentInfoOut Execute(CodeActivityContext context)
        {
            var deploymentRequestId = context.GetValue(this.DeploymentRequestId);
            var client = VConnectClientProvider.GetVConnectClientProvider(context, this.VConnectApiConnectionName).GetAdminClient();
            // Blocks the workflow thread until the service answers; failures arrive wrapped in
            // AggregateException.
            var result = client.DeployApprovedDeploymentRequest(deploymentRequestId).Result;
            this.Result.Set(context, result);
            return result;
        }
    }
}
