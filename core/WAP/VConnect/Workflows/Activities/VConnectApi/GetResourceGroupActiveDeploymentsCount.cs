namespace SelbeLix.WAP.VConnect.Workflows.Activities.VConnectApi
{
    using System.Activities;

    using SelbeLix.WAP.VConnect.Workflows.Activities.Providers;

    /// <summary>
    /// This activity attempts to get the number of active deployments to the resource group specified by the deployment request with given ID, and return the result.
    /// </summary>
    public class GetResourceGroupActiveDeploymentsCount : CodeActivity<int>
    {
        /// <summary>
        /// Gets or sets the ID of the deployment request that refers to the target resource group about of which the count of active deployments is retrieved.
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
        /// <returns>The count of active deployments.</returns>
        protected override int Execute(CodeActivityContext context)
        {
            // The count is looked up by deployment request ID; the service resolves the resource
            // group from that request.
            var deploymentRequestId = context.GetValue(this.DeploymentRequestId);
            var client = VConnectClientProvider.GetVConnectClientProvider(context, this.VConnectApiConnectionName).GetAdminClient();
            // Result blocks synchronously, and any service error faults the activity as an
            // AggregateException.
            var result = client.GetResourceGroupActiveDeploymentsCount(deploymentRequestId).Result;
            this.Result.Set(context, result);
            return result;
        }
    }
}
