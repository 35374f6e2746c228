using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    /// <summary>
    /// A queued ARM template deployment: the stored deployment, its id and whether queuing it failed.
    /// </summary>
    public class ArmTemplateDeploymentStateData : DeploymentData
    {
        public ArmTemplateDeploymentStateData(IDeploymentData data) : base(data) { }
        public TaskStatus TaskStatus { get; set; }
        public long? DeploymentExecutionId { get; set; }
        public DeploymentData Deployment { get; set; }
    }

    /// <summary>
    /// ARM template deployments of the vConnect API, run as DeployGeneralArmTemplate deployments
    /// (resource group, validation, deployment, VM sync) by the deployment engine.
    /// </summary>
    public static class ApiGateway
    {
        private static VConnectDataContext GetDataContext() => (VConnectDataContext)SelbeLixApi.GetCurrentConfigSetting(HttpContext.Current).GetDataContext();

        public static async Task<ArmTemplateDeploymentCreationOptions> ArmTemplateDeployemntOptionsAsync(CreateArmTemplateDeploymentCreationOptionsInData input)
        {
            using (var context = GetDataContext())
            {
                var connection = context.PlatformConnections.Single(c => c.ConnectionId == input.SubscriptionConnectionId);
                var options = new ArmTemplateDeploymentCreationOptions { ConnectionName = connection.ConnectionName, SubscriptionConnectionId = connection.ConnectionId };
                options.TemplateInfos.AddRange(context.GetTenantResourceTemplates(ResourceTemplateType.AzureResourceManager, input.SubscriptionIdUniqueReference).ToList()
                    .Select(t => new ArmTemplateBasicInfo { Name = t.Name, ResourceTemplateId = t.Id }));
                return await Task.FromResult(options);
            }
        }

        /// <summary>
        /// Stores the deployment of the template with the given parameter values; the deployment
        /// engine runs it.
        /// </summary>
        public static async Task<ArmTemplateDeploymentStateData> StartArmTemplateDeploymentInExistingResourceGroupAsync(VirtualMachineActionInputData input)
        {
            using (var context = GetDataContext())
            {
                var template = context.GetResourceTemplate(input.ResourceTemplateId);
                var armParameters = new JsonParameters();
                foreach (var parameter in ParamDefHelper.GetParametersList(input.TemplateJson))
                {
                    armParameters.Add(parameter.Name, parameter.DefaultValue);
                }
                // TenantController.InternalDeployArmTemplate hands the deployment's name over as ResourceGroupName; the
                // template goes into the tenant's resource group of ResourceGroupId, whose Azure group it has looked up.
                var resourceGroupName = context.ResourceGroups.Single(g => g.Id == input.ResourceGroupId).Name;
                var deploymentData = new DeployGeneralArmTemplate(input.SubscriptionId, input.SubscriptionIdUniqueReference, input.UserInfo?.UserId, resourceGroupName,
                    input.ResourceGroupId, input.ResourceGroupLocation, false, input.ResourceGroupName, template.ResourceTemplateJson, armParameters, null).GetDeploymentData();
                deploymentData.OwnerEmailId = input.UserInfo?.UserId;
                // The template reports its deployment as running; the deployment service takes up only created ones.
                deploymentData.Status = DeploymentStatus.Created;
                var deployment = context.Deployments.Add(new DeploymentData(deploymentData));
                await context.SaveChangesAsync();
                return new ArmTemplateDeploymentStateData(deployment) { TaskStatus = TaskStatus.WaitingToRun, DeploymentExecutionId = deployment.DeploymentId };
            }
        }
    }
}
