namespace SelbeLix.WAP.VConnect.Workflows.Activities.VConnectApi
{
    using System.Activities;

    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.Workflows.Activities.Providers;

    /// <summary>
    /// This activity attempts to get the last known status of the deployment with the given deployment ID.
    /// </summary>
    public sealed class GetDeploymentStatusActivity : CodeActivity<DeploymentInfoOut>
    {
        /// <summary>
        /// Gets or sets the ID of the deployment about which to get the latest status.
        /// </summary>
        [RequiredArgument]
        public InArgument<long> DeploymentId { get; set; }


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
            // Blocks on the async call with Result, so a service failure surfaces as an
            // AggregateException that faults the activity.
            var deploymentId = context.GetValue(this.DeploymentId);
            var client = VConnectClientProvider.GetVConnectClientProvider(context, this.VConnectApiConnectionName).GetAdminClient();
            var result = client.GetDeploymentAsync(deploymentId).Result;
            // Set explicitly as well as returned; both paths carry the same object.
            this.Result.Set(context, result);
            return result;
        }
    }
}
