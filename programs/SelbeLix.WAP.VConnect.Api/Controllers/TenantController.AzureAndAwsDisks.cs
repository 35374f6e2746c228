using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.Api;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Resources.Models;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// API to manage Tenants.
    /// </summary>
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// This call triggers new Aws disk operation
        /// </summary>
        /// <param name="subscriptionId"> subscriptionId of the subscription for Aws</param>
        /// <param name="vmDiskOperationInput">Aws disk operation input parameter</param>
        /// <returns>OperationResultOut object having the information whether the operation has succeeded or failed</returns>
        [WebAPI.OutputCache.InvalidateCacheOutput("VirtualMachines")]
        [WebAPI.OutputCache.InvalidateCacheOutput("VirtualMachine")]
        [System.Web.Http.HttpPost]
        public async Task<OperationResultOut> AwsVMDiskOperation(string subscriptionId, AwsVMDiskOperationInput vmDiskOperationInput)
        {
            var response = await VirtualMachineDisksService.AwsVMDiskOperation(subscriptionId, vmDiskOperationInput);
            return response;
        }

        /// <summary>
        /// This call triggers new resource group creation
        /// </summary>
        /// <param name="connection">Azure connection under which the resource group is looked up or created</param>
        /// <param name="resourceGroupName">Name of the resource group</param>
        /// <param name="location">Location of the resource group</param>
        /// <param name="tenantStates">Value for the resource group tags</param>
        /// <param name="tenantType">Value for the resource group tags</param>
        /// <param name="userId">Value for the resource group tags</param>
        /// <returns>AzureResourceGroup object</returns>
        public async Task<ResourceGroupExtended> CreateAzureResourceGroup(AzureConnection connection, string resourceGroupName, string location, string tenantStates, string tenantType, long userId)
        {
            // An existing group is returned as found, and its tags are neither checked nor
            // updated; tags are applied only when the group is created here.
            var arm = DiscoverAzureVMsOp.CreateArmHelper(connection);
            ResourceGroupExtended resourceGroup = await arm.GetResourceGroup(resourceGroupName);
            
            if (resourceGroup == null)
            { //if resource group does not exist, attempt to create it
                // Location is needed only for creation, so a missing location is an error only
                // when the group does not already exist.
                if (string.IsNullOrEmpty(location))
                {
                    throw new Exception("Resource group with name " + resourceGroupName + " does not exist " +
                                        ", and Location is not provided. Cannot create the resource group.");
                }
                try
                {
                    var tags = CreateAzureResourceGroupOp.CreateAzureResourceGroupTags(tenantStates, tenantType, userId);

                    resourceGroup = await arm.CreateResourceGroup(resourceGroupName, tags, location);

                    // A null result after creation is treated as failure rather than returned, so
                    // callers never receive null from this method.
                    if (resourceGroup == null)
                        throw new Exception("Resource group with name " + resourceGroupName + " apparently did not get created.");
                }
                catch (AggregateException ex)
                {
                    // The inner messages are joined with no separator and the outer message is
                    // appended after them, so the text reads as one run-on string.
                    string flattenedInnerExceptionMessages = ex.Flatten().InnerExceptions.Aggregate(string.Empty, (current, exex) => current + exex.Message);
                    throw new Exception(string.Format("Failed in Create Resource Group (NAME: {0}): {1}", resourceGroupName, flattenedInnerExceptionMessages + ex.Message));
                }
            }
            return resourceGroup;
        }

        /// <summary>
        /// This call deploys any ARM Template
        /// </summary>
        /// <param name="subscriptionId">Azure Subscription Id, GUID type Id</param>
        /// <param name="deployResourceTemplateInput">DeployResourceTemplateInput object containing name,
        ///  pick template id and fields to update in the template (corresponds to PowerShell script parameters)</param>
        /// <param name="resourceGroup">Resource group the template is deployed to</param>
        /// <param name="resourceTemplate">Template that is deployed</param>
        /// <param name="userInfo">User that requested the deployment</param>
        /// <returns>DeploymentData object of the started deployment</returns>
        public async Task<DeploymentData> DeployArmTemplate(string subscriptionId, DeployResourceTemplateInput deployResourceTemplateInput,
            ResourceGroupData resourceGroup, ResourceTemplateData resourceTemplate, ConnectedUserInfo userInfo)
        {
           
            // The ResourceGroupName parameter must appear exactly once, or Single throws. Its
            // value is split on ParamValue.SplitokensWithIndex with empty entries dropped, giving
            // the resource group name first and the tenant id second.
            var paramStr = deployResourceTemplateInput.TemplateParamValues.Values.Single(e => e.Name == nameof(DeployResourceTemplateInput.ResourceGroupName)).Value.Split(
                new[] { ParamValue.SplitokensWithIndex },
                StringSplitOptions.RemoveEmptyEntries);
            var rg = paramStr[0];
            // int.Parse throws if the second token is missing, so a value without the separator
            // fails here and not during deployment.
            var tenantId = int.Parse(paramStr[1]);
            // StorageAccountName is optional; FirstOrDefault yields null when it is absent, and
            // the fallback name below is used instead.
            var stor = deployResourceTemplateInput.TemplateParamValues.Values.FirstOrDefault(e => e.Name == nameof(DeployResourceTemplateInput.StorageAccountName));

            //storage account is mandatory for arm. If storage account is not specified use resource group as hint.
            deployResourceTemplateInput.ResourceGroupName = rg;
            
            // When no storage account is given, the name is the resource group, then "azbill",
            // then the template name. For a group "rg1" and template "web" that is "rg1azbillweb".
            return await this.InternalDeployArmTemplate(subscriptionId, tenantId, resourceGroup.Id, null,
                stor?.Value ?? (deployResourceTemplateInput.ResourceGroupName + "azbill" + resourceTemplate.Name), deployResourceTemplateInput, userInfo);
        }

        /// <summary>
        /// Gets a list of available Azure images  offers . image type will be default to Windows
        /// </summary>
        /// <param name="subscriptionId">subscription id is mandatory</param>
        /// <param name="projectId">project id under which the subscription connection is looked up</param>
        /// <param name="location">location is optional. if ommitted, the location registered with the subscription id is used</param>
        /// <param name="imageType">no use as of now, default is takes as "Windows"</param>
        /// <param name="publisher">publisher name of the image</param>
        /// <param name="offer">name of the offer</param>
        /// <param name="sku">name of the SKU</param>
        /// <param name="version">version of the image</param>
        /// <returns></returns>
        public async Task<AzureVirtualMachineImage> GetAzureVirtualMachineImage(string subscriptionId, int projectId, string location, string imageType, string publisher, string offer,
                                                                                string sku, string version)
        {
            // The user name is read here but not used by the rest of this method.
            var userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            using (var dataContext = this.GetDataContext())
            {
                var connectionInfo = dataContext.GetSubscriptionConnectionInfo(subscriptionId, projectId);
                var platformConnectionData =
                    dataContext.PlatformConnections.FirstOrDefault(
                        pc => pc.ConnectionId == connectionInfo.ConnectionId);
                var azureConnectionData = new AzureConnection(platformConnectionData);
                // Only a null location falls back to the connection default; an empty string is
                // passed on to the image lookup as it is.
                location = location ?? azureConnectionData.DefaultLocation;
                var computeManagementClient =
                    await this.GetOrCreateConnectionProvider(platformConnectionData).ArmHelper.GetComputeManagementClient();
                // The image is fetched with a synchronous call inside this async method.
                var image = computeManagementClient.VirtualMachineImages.Get(location, publisher, offer,
                    sku, version);
                var azureVirtualMachineImage = new AzureVirtualMachineImage(image.Name, image.Location, image.Id, image.Tags);
                if (image.Plan != null)
                    azureVirtualMachineImage.Plan = new PurchasePlan(image.Plan.Publisher,
                        image.Plan.Name, image.Plan.Product);
                if (image.OsDiskImage != null)
                    azureVirtualMachineImage.OsDiskImage = new OsDiskImage((int)(image.OsDiskImage.OperatingSystem));

                // Data disk images are optional on an image; when there are none, the list stays
                // as AzureVirtualMachineImage created it.
                if (image.DataDiskImages != null)
                {
                    foreach (var dataDiskImage in image.DataDiskImages)
                    {
                        var azureDataDiskImage = new DataDiskImage(dataDiskImage.Lun);
                        azureVirtualMachineImage.DataDiskImages.Add(azureDataDiskImage);
                    }
                }
                return azureVirtualMachineImage;
            }
            
        }
    }
}
