/*
 * Tenant-controller actions for Azure resources and resource templates. Most methods open their
 * own data context, find a subscription connection and its platform connection, and pass the work
 * to the connection provider or to template services. Deleting a resource and listing locations
 * both get their provider from GetOrCreateConnectionProvider. Cloning a local share template saves
 * the template first, then builds its parameter definition from the stored record.
 * GetDeploymentStatus validates a deployment request, then either deploys the template or only
 * records it; any exception goes to the call log and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.Api;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using TemplateDetailsLocalShare = SelbeLix.WAP.VConnect.DataContracts.TemplateDetails.LocalShareTemplateDetails;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using System.Web;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Delete a azure resource.
        /// </summary>
        [HttpPost]
        public async Task<OperationResultOut> DeleteAzureResourceAsync(string subscriptionConnectionId, AzureResourceOut azureResource)
		{
            // The current user name is passed to the provider as the user who runs the delete.
            var loggedinUserName = SelbeLix.Api.SelbeLixApi.GetCurrentUserName(HttpContext.Current);

			using (var dataContext = GetDataContext())
			{
                // The lookup uses both the route's subscription id and the connection id carried
                // by the resource; a null result means the pair did not match, and the error names
                // the resource's connection id.
                var subscriptionConnection = dataContext.GetSubscriptionConnectionInfo(subscriptionConnectionId, azureResource.SubscriptionConnectionId);
                if (subscriptionConnection == null)
                    throw new InvalidOperationException(String.Format(Resources.LookUpTenantUseConnectionError, azureResource.SubscriptionConnectionId));

                // The provider is chosen from the platform connection whose ConnectionId matches
                // the subscription connection's.
                var platformConnection = dataContext.PlatformConnections.FirstOrDefault(c => c.ConnectionId == subscriptionConnection.ConnectionId);

				// The exclusivity flag and the template queue source type go with the delete
				// request, and the call is awaited so its completion state can be read.
				var ret = await GetOrCreateConnectionProvider(platformConnection).DeleteResource(subscriptionConnectionId, azureResource.ResourceGroup, azureResource.ResourceName,
                    azureResource.ResourceType, loggedinUserName, IsAzureSubscriptionExclusiveToTenant(platformConnection, subscriptionConnectionId), Resources.OperationQueueSourceTypeTemplate);

				// ResultMessage fills both ErrorDetails and ErrorMessage, so a successful result
				// still carries the provider's message.
				return new OperationResultOut
				{
                    Command = "Delete Resource Group",
					ErrorDetails = ret.ResultMessage,
					ErrorMessage = ret.ResultMessage,
                    IsSuccess = ret.IsCompletedSuccessfully,
				};
			}
		}

        /// <summary>
        /// Lists the azure locations available to the specified subscription connection.
        /// </summary>
        public async Task<List<AzureLocation>> GetAzureLocationsAsync(string subscriptionId, int subscriptionConnectionId)
        {
            var locations = new List<AzureLocation>();
            SelbeLix.Api.SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            using (var dataContext = GetDataContext())
            {
                var subscriptionConnection = dataContext.GetSubscriptionConnectionInfo(subscriptionId, subscriptionConnectionId);
                var platformConnection = dataContext.PlatformConnections.FirstOrDefault(c => c.ConnectionId == subscriptionConnection.ConnectionId);
                var azureProvider = GetOrCreateConnectionProvider(platformConnection);
                // The provider's ArmHelper lists the locations, and they are copied into a new
                // list that the method returns.
                locations.AddRange(await azureProvider.ArmHelper.ListLocations());
            }

            return locations;
        }

        /// <summary>
        /// Adds or updates the data domain platform connection.
        /// </summary>
        private async Task AddPlatformConnectionAsync(DataDomainConnectionIn connectionIn)
        {
            // Adds or updates the connection through a connection service built on
            // RepositoryFactory; this method opens no data context of its own.
            await new VConnectConnectionsService(RepositoryFactory, false).AddOrUpdatePlatformConnection(connectionIn, true, null);
        }

        /// <summary>
        /// Saves a local share arm template and updates its parameters.
        /// </summary>
        private async Task<ResourceTemplateParamDef> CloneLocalShareArmTemplateAsync(TemplateDetailsLocalShare templateDetails, string subscriptionId)
        {
            using (var dataContext = GetDataContext())
            {
                var userInfo = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                // The template is stored as a LocalShareArmTemplate with subscription scope, owned
                // by the calling user's id.
                var resourceTemplate = dataContext.AddResourceTemplate(templateDetails.ItemDisplayName, templateDetails.TemplateJson, ResourceTemplateType.LocalShareArmTemplate,
                    userInfo.UserId, null, subscriptionId, ResourceTemplateScopeType.Subscription);
                // Saving happens before the parameter definition is built, so the definition and
                // the parameter update work from the persisted template record.
                await dataContext.SaveChangesAsync();

                var paramDef = CommonVirtualMachineService.GetArmResourceTemplateParamDef(resourceTemplate);
                // Parameters are updated with the same data context, and IsAdmin passes on the
                // caller's role.
                await UpdateArmResourceTemplateParams(subscriptionId, paramDef, dataContext, IsAdmin);
                return paramDef;
            }
        }

        /// <summary>
        /// Validates a template deployment request for a tenant and returns its deployment data, or
        /// null if any step throws.
        /// </summary>
        private async Task<DeploymentData> GetDeploymentStatus(string tenantId, DeployResourceTemplateInput input, ConnectedUserInfo userInfo)
        {
            // The call log gets the tenant and method name before any work, so a failure logged
            // below is filed under this call.
            UpdateCallLogSubscriptionAndMethodProperties(tenantId, "GetDeploymentStatus");

            try
            {
                using (var dataContext = GetDataContext())
                {
                    // Only a resource group with this subscription and name whose provisioning
                    // status is Available matches; the two enums are compared by their integer
                    // values.
                    var resourceGroup = dataContext.ResourceGroups.FirstOrDefault(rg => rg.SubscriptionId == tenantId && rg.Name == input.ResourceGroupName
                        && (int)rg.ProvisioningStatus == (int)SelbeLix.WAP.VConnect.DataContracts.ResourceGroups.ResourceGroupProvisioningStatus.Available);
                    var template = dataContext.GetResourceTemplate(input.ResourceTemplateId);
                    // Validation runs before anything is deployed or recorded, so a rejected
                    // request ends in the catch block below.
                    ValidateTemplateDeployment(tenantId, input, dataContext, resourceGroup, template);
                    // Templates other than SelbeLixV2 and VmImages are deployed now; those two
                    // types only get a deployment record.
                    if (template.TemplateType != ResourceTemplateType.SelbeLixV2
                        && template.TemplateType != ResourceTemplateType.VmImages)
                    {
                        return await DeployResourceTemplateAsync(tenantId, input, userInfo, resourceGroup, template);
                    }
                    else
                    {
                        return CreateDeploymentRecord(tenantId, input, userInfo, dataContext, resourceGroup, template);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is written to the call log in place of being rethrown, so
                // callers see only the null return.
                UpdateCallLogMessageStatus(String.Format(Resources.TenantControllerError, ex.Message));
            }

            return null;
        }
    }
}
