/*
 * Handles a tenant's Azure resource templates: it updates and adds user-defined templates, builds
 * the options for a new ARM deployment, passes resource create or update calls to an Azure
 * connection provider, and gets deployment cost estimates. Each method opens its own data context
 * and disposes it before returning. The template methods and BuildTenantResources run the licence
 * checks before any database work. The updating and adding of templates goes through the
 * ParamDefHelper calls, which turn template JSON and parameter values into the stored parameters
 * JSON.
 */
using SelbeLix.Api;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using Task = System.Threading.Tasks.Task;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        public async Task UpdateResourceTemplate(long resourceTemplateId, string scopeId, ArmTemplateInput templateInput)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.VConnectServices.Protection.LicenseFeatures.CreateResourceTemplate);

            SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

            using (var dataContext = GetDataContext())
            {
                var resouceTemplate = dataContext.GetResourceTemplate(resourceTemplateId);

                if (resouceTemplate == null)
                {
                    throw new Exception(string.Format(VConnect.Common.VConnectResources.ResourceTemplateIdNotExists, resourceTemplateId));
                }
                // Admins skip both checks below, so they may edit a template of any scope and
                // reuse any name. A tenant may only edit its own Tenant-scoped template, and the
                // new name may match only that template: renaming template 5 to its current name
                // passes, while taking the name of template 7 throws.
                if (!IsAdmin)
                {
                    if (resouceTemplate.Scope != ResourceTemplateScopeType.Tenant ||
                        resouceTemplate.ScopeId != scopeId)
                    {
                        throw new InvalidOperationException();
                    }
                    var templateWithSameName = dataContext.GetResourceTemplate(templateInput.Name, ResourceTemplateScopeType.Tenant,
                        scopeId);
                    if (templateWithSameName != null && templateWithSameName.Id != resourceTemplateId)
                    {
                        throw new Exception(VConnect.Common.VConnectResources.ResourceTemplateExists);
                    }
                }

                resouceTemplate.Name = templateInput.Name;
                resouceTemplate.ResourceTemplateJson = templateInput.TemplateJson;
                // The parameters come from the new template JSON, not the stored one, so the merge
                // works against the template being saved.
                var platformTemplate = AzureVmTemplateParamDefHelper.GetParametersList(
                    Template.LoadFromJson(templateInput.TemplateJson));

                var paramList = ParamDefHelper.CheckAndMergeParameters(platformTemplate,
                    templateInput.TemplateParameters, false, false);
                // After the merge, a parameter with no default takes the default declared in the
                // template JSON. A parameter not declared there keeps its empty default.
                foreach (var param in paramList)
                {
                    if (string.IsNullOrEmpty(param.DefaultValue) && platformTemplate.Contains(param.Name))
                    {
                        param.DefaultValue = platformTemplate.Get(param.Name).DefaultValue;
                    }
                }
                var paramListJson = ParamDefHelper.GetJson(paramList);
                resouceTemplate.TemplateParametersJson = paramListJson;

                // Name, JSON and parameters are written in one save.
                await dataContext.SaveChangesAsync();
            }
        }

        public async Task<OperationResultOut> AddResourceTemplate(string templateName, long templateId, string scopeId,
            List<ParamVal> resourceTemplateParameters)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.VConnectServices.Protection.LicenseFeatures.CreateResourceTemplate);
            var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            using (var dataContext = GetDataContext())
            {
	            // The stored template JSON is a hidden ARM object parameter with an empty name,
	            // not a full template. The given parameter values are laid over it to build the
	            // parameters JSON.
	            var parametersListOut = new ParamDef(Parameter.ArmObjectType, "") {IsHidden = true};
	            var parametersInJson = JsonConvert.SerializeObject(parametersListOut);
                var templateParametersJson = ParamDefHelper.GetJson(
                    ParamDefHelper.GetResourceTemplateParameters(parametersListOut, resourceTemplateParameters));

                // When there is no user info, the owner id is null instead of the call throwing.
                dataContext.AddResourceTemplate(templateName, parametersInJson, ResourceTemplateType.UserDefined, userInfo?.UserId,
                    templateParametersJson, scopeId, ResourceTemplateScopeType.Tenant);
                dataContext.SaveChanges();
            }

            // Nothing is awaited, so the method runs synchronously, and success is reported
            // whenever the save did not throw.
            OperationResultOut res = new OperationResultOut {Command = "ADDTENANTRESTEMPLATE", IsSuccess = true};
            return res;
        }

        public async Task<OperationResultOut> CreateOrUpdateResources(long subscriptionConnectionId, string scopeId,
            AzureResourceIn azureResourceIn)
        {
            using (var dataContext = GetDataContext())
            {
                var subscriptionConnections =
                    dataContext.GetSubscriptionConnectionInfos(scopeId, ConnectionTypeEnum.Azure).Where(x => x.Id == subscriptionConnectionId);
                // No licence check runs here. The loop keeps the platform connection of the last
                // subscription connection with the given id. With no match, the empty
                // PlatformConnectionData created here goes to the provider lookup.
                var connectionData = new PlatformConnectionData();
                foreach (var subscriptionConnection in subscriptionConnections)
                {
                    connectionData =
                        dataContext.PlatformConnections.FirstOrDefault(
                            x => x.ConnectionId == subscriptionConnection.ConnectionId);
                }

                var azureConnectionProvider = GetOrCreateConnectionProvider(connectionData);
                return await azureConnectionProvider.CreateOrUpdateResources(scopeId, azureResourceIn);
            }
        }

        public async Task<ArmTemplateDeploymentCreationOptions> BuildTenantResources(string scopeId,
            int subscriptionConnectionId, long connectionId)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.VConnectServices.Protection.LicenseFeatures.CreateResourceTemplate);

            SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

            ArmTemplateDeploymentCreationOptions armTemplateModel = new ArmTemplateDeploymentCreationOptions
            {
                SubscriptionConnectionId = subscriptionConnectionId
            };

            using (var dataContext = GetDataContext())
            {
                var connection = dataContext.GetSubscriptionConnectionInfo(scopeId, subscriptionConnectionId);
                // Single throws when the subscription connection maps to no platform connection or
                // to more than one.
                var dbConnection = dataContext.PlatformConnections.Single(x => x.ConnectionId == connection.ConnectionId);

                // New resource groups may be created only on a connection owned by this tenant's
                // subscription. The scope id comparison ignores case, so "ABC" matches "abc".
                bool isTenantScoped = (dbConnection.Scope == ConnectionScope.TenantSubscription) &&
                                      scopeId.Equals(dbConnection.ScopeId, StringComparison.OrdinalIgnoreCase);

                armTemplateModel.IsAllowNewResourceGroupCreation = isTenantScoped;
                armTemplateModel.ConnectionName = dbConnection.ConnectionName;
                var connectionProvider = GetOrCreateConnectionProvider(dbConnection);

                // Locations and resource groups are read from Azure through the provider, while
                // the template list comes from the database and holds only this tenant's
                // user-defined templates.
                armTemplateModel.Locations.AddRange(await connectionProvider.ArmHelper.ListLocations());
                armTemplateModel.AzureResourceGroups.AddRange(await connectionProvider.GetResourceGroups());
                foreach (var template in
                    dataContext.GetTenantResourceTemplates(ResourceTemplateType.UserDefined, scopeId).ToList())
                {
                    armTemplateModel.TemplateInfos.Add(new ArmTemplateBasicInfo
                    {
                        Name = template.Name,
                        ResourceTemplateId = template.Id
                    });
                }
            }

            return armTemplateModel;
        }

        private async Task<DeploymentRequestCostEstimateOut> GetDeploymentRequestCostEstimateInternalAsync(string tenantId, CreateDeploymentRequestInput input)
        {
            using (var dataContext = GetDataContext())
            {
                // The estimate is awaited inside the using block, so the data context stays open
                // until the helper has finished with it.
                var costCalculator = new DeploymentCostEstimationHelper(dataContext);
                return await costCalculator.GetDeploymentRequestCostEstimate(tenantId, input);
            }
        }
    }
}
