/*
 * Exposes tenant-facing endpoints that create, update and delete SPF and Azure networks, manage
 * and list resource templates and connections, and queue a resource template deployment for a
 * subscription. The network actions stamp the caller's name on the input and check the feature
 * license for the input's connection type. They then hand off to NetworksService, and their
 * attributes invalidate the cached network listings. A deployment runs in a fixed order: license
 * checks, a check of the parameter values, lookup of the resource group and template, validation,
 * and then a new deployment record is written. Most actions also write progress and failure
 * messages into the call log.
 */
using SelbeLix.WAP.VConnect.Api.License;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using System.Threading.Tasks;
    using System.Web;
    using SelbeLix.Api;
    using SelbeLix.Operations.Common;
    using SelbeLix.Operations.Persistence.Sql;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.Api.Operations;
    using SelbeLix.WAP.VConnect.Api.Service;
    using WAP.VConnect.DataContracts;
    using WAP.VConnect.DataContracts.ResourceTemplates;
    using WAP.VConnect.DataContracts.Roles;
    using WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
    using WAP.VConnect.Persistence.Sql.Data.ResourceTemplates;
    using OperationResultOut = SelbeLix.WAP.VConnect.ApiClient.DataContracts.OperationResultOut;
    using SpfNetworkInput = SelbeLix.WAP.VConnect.ApiClient.DataContracts.SpfNetworkInput;
    using AzureNetworkInput = SelbeLix.WAP.VConnect.ApiClient.DataContracts.AzureNetworkInput;


    public sealed partial class TenantController : AdminTenantCommonController
    {
        #region Create Network - SPF

        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetNetworks")]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetConnectionNetworks")]
        public OperationResultOut CreateSpfNetwork(string subscriptionId, SpfNetworkInput input)
        {
            // The creator is set on the server from the current user, so any value the client sent
            // in this field is overwritten.
            input.CreatedOrUpdatedBy = CurrentUserName;
            // The feature to check is picked by indexing ProductFeatures with the input's
            // connection type, and the check runs before the service call.
            VConnectLicenseManager.CheckFeatureLicenseViolations(WAP.Common.VConnectConstants.ProductFeatures[input.ConnectionType]);
            return NetworksService.CreateOrUpdateSpfNetwork(subscriptionId, input);
        }

        /// <summary>
        /// Update goes through the same service method as create; the OperationResultOut it returns
        /// is discarded here.
        /// </summary>
        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetNetworks")]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetConnectionNetworks")]
        public void UpdateSpfNetwork(string subscriptionId, SpfNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;
            VConnectLicenseManager.CheckFeatureLicenseViolations(WAP.Common.VConnectConstants.ProductFeatures[input.ConnectionType]);
            NetworksService.CreateOrUpdateSpfNetwork(subscriptionId, input);
        }

        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetNetworks")]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetConnectionNetworks")]
        public void DeleteSpfNetwork(string subscriptionId, SpfNetworkInput input)
        {
            // Delete still stamps the current user and checks the feature license before the
            // service removes the network.
            input.CreatedOrUpdatedBy = CurrentUserName;
            VConnectLicenseManager.CheckFeatureLicenseViolations(WAP.Common.VConnectConstants.ProductFeatures[input.ConnectionType]);
            NetworksService.DeleteSpfNetwork(subscriptionId, input);
        }
        #endregion

        #region Create Network - Azure

        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetConnectionNetworks")]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetNetworks")]
        public OperationResultOut CreateAzureNetwork(string subscriptionId, AzureNetworkInput input)
        {
            // Azure inputs carry a second user field, WAPUserId, which create and update both fill
            // from the current user name.
            input.CreatedOrUpdatedBy = CurrentUserName;
            input.WAPUserId = CurrentUserName;
            VConnectLicenseManager.CheckFeatureLicenseViolations(WAP.Common.VConnectConstants.ProductFeatures[input.ConnectionType]);
            return NetworksService.CreateOrUpdateAzureNetwork(subscriptionId, input);
        }

        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetNetworks")]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetConnectionNetworks")]
        public void UpdateAzureNetwork(string subscriptionId, AzureNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;
            input.WAPUserId = CurrentUserName;
            VConnectLicenseManager.CheckFeatureLicenseViolations(WAP.Common.VConnectConstants.ProductFeatures[input.ConnectionType]);
            NetworksService.CreateOrUpdateAzureNetwork(subscriptionId, input);
        }

        [HttpPost]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetNetworks")]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetConnectionNetworks")]
        public void DeleteAzureNetwork(string subscriptionId, AzureNetworkInput input)
        {
            // Unlike create and update, delete sets only CreatedOrUpdatedBy and leaves WAPUserId
            // as the client sent it.
            input.CreatedOrUpdatedBy = CurrentUserName;
            VConnectLicenseManager.CheckFeatureLicenseViolations(WAP.Common.VConnectConstants.ProductFeatures[input.ConnectionType]);
            NetworksService.DeleteAzureNetwork(subscriptionId, input);
        }

        #endregion

        #region Resource Templates

        // POST api/tenant/CreateOrEditResourceTemplate/subid/
        [HttpPost]
        [SelbeLix.Api.CallLog]
        public void CreateOrEditResourceTemplate(string subscriptionId, CreateResourceTemplateInput input)
        {
            try
            {
                // The call log is tagged twice in this method with different method values, first
                // here and again just before the save, so the log shows how far the request got.
                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690785785));

                VConnectLicenseManager.CheckLicenseViolations();
                VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));

                // The caller's identity comes from the current HTTP context and is handed to the
                // service, which records the template against that user.
                var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690785705));

                ResourceTemplatesService.AddOrUpdateResourceTemplate(subscriptionId, input, userInfo);

                UpdateCallLogMessageStatus(ResourceStringDecoder.GetString(690785695));
            }
            catch (Exception ex)
            {
                // The failure message is written to the call log first, and then the exception is
                // rethrown so the client still receives the error.
                UpdateCallLogMessageStatus(string.Format(ResourceStringDecoder.GetString(690785393), ex.Message));
                throw ex;
            }
        }

        // GET api/tenant/GetResourceTemplateCreateOptions/subid/
        [HttpGet]
        [SelbeLix.Api.CallLog]
        public ResourceTemplateCreateOptions GetResourceTemplateCreateOptions(string subscriptionId)
        {
            // The call log is tagged before the try block, so the entry exists even when a license
            // check fails.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690785333));

            try
            {
                VConnectLicenseManager.CheckLicenseViolations();
                VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));
                return this.VMService.GetResourceTemplateCreateOptions(subscriptionId);
            }
            catch (Exception ex)
            {
                // A failure is only recorded in the call log; the exception is not rethrown.
                UpdateCallLogMessageStatus(string.Format(ResourceStringDecoder.GetString(690785516), ex.Message));
            }
            // Reached only after an exception, so callers get null instead of an error response.
            return null;
        }

        // GET api/tenant/GetConnectionsList/subid/
        [HttpGet]
        [SelbeLix.Api.CallLog]
        public List<ConnectionBasicInfo> GetConnectionsList(string subscriptionId)
        {
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690785452));

            try
            {
                // This empty list is replaced by the query result; the context is disposed before
                // the list is returned.
                List<ConnectionBasicInfo> connectionList = new List<ConnectionBasicInfo>();

                using (VConnectDataContext context = GetDataContext())
                {
                    connectionList = context.GetConnectionBasicInfos(subscriptionId);
                }

                return connectionList;
            }
            catch (Exception ex)
            {
                // As in the other read actions, a failure is logged and the method falls through
                // to return null.
                UpdateCallLogMessageStatus(string.Format(ResourceStringDecoder.GetString(690785461), ex.Message));
            }
            return null;
        }

        // POST api/tenant/DeployResourceTemplate/subid/
        [HttpPost]
        [SelbeLix.Api.CallLog]
        [WebAPI.OutputCache.InvalidateCacheOutput("GetDeployments", typeof(TenantController))]
        [WebAPI.OutputCache.InvalidateCacheOutput("Deployments", typeof(SelbeLix.Api.Controllers.DeploymentsController))]
        public async Task<DeploymentInfoOut> DeployResourceTemplate(string subscriptionId, DeployResourceTemplateInput input)
        {
            // The call log takes the method name from Miscellaneous.CurrentMethodName rather than
            // from a resource string.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, Miscellaneous.CurrentMethodName);

            try
            {
                VConnectLicenseManager.CheckLicenseViolations();
                VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));

                var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                // The parameter values are checked before any database lookup or write, so a
                // rejected value stops the deployment before a record is created.
                CheckInputParamsForSafePowerShellUse(input.TemplateParamValues);

                var deploymentData = await this.InternalDeployResourceTemplate(subscriptionId, input, userInfo);

                // After a successful deployment, the deployment's name and id are stored as
                // call-log properties, so a log entry can be matched to its deployment record.
                UpdateCallLogProperty(ResourceStringDecoder.GetString(690785333), deploymentData.DeploymentName);
                UpdateCallLogProperty(ResourceStringDecoder.GetString(690785326), deploymentData.DeploymentId);
                UpdateCallLogMessageStatus(ResourceStringDecoder.GetString(690785232));

                return new DeploymentInfoOut(deploymentData);
            }
            catch (Exception ex)
            {
                UpdateCallLogMessageStatus(string.Format(ResourceStringDecoder.GetString(690785135), ex.Message));
                throw ex;
            }
        }

        #region Private methods

        /// <summary>
        /// Passes the template's Params, the caller's context and an empty string to
        /// VMService.UpdateParamsWithValueSetWith, and awaits it.
        /// </summary>
        [SelbeLix.Api.CallLog]
        public async Task UpdateArmResourceTemplateParams(
            string subscriptionId,
            ResourceTemplateParamDef template,
            VConnectDataContext context,
            bool isAdmin)
        {
            await this.VMService.UpdateParamsWithValueSetWith(subscriptionId, template.Params, context, string.Empty);
        }

        /// <summary>
        /// Looks up the resource group and template in one data context and validates them, then
        /// delegates record creation. An exception is added to the call log and rethrown, so
        /// DeployResourceTemplate also logs its failure status.
        /// </summary>
        [CallLog]
        public async Task<DeploymentData> InternalDeployResourceTemplate(string subscriptionId, DeployResourceTemplateInput input, ConnectedUserInfo userInfo)
        {
            try
            {
                using (VConnectDataContext context = GetDataContext())
                {
                    // A group with the same name and subscription still matches in any
                    // provisioning status except Deleted; FirstOrDefault yields null when none
                    // match, and the validation rejects that.
                    ResourceGroupData resourceGroup = context.ResourceGroups.Where(c => c.Name == input.ResourceGroupName && c.SubscriptionId == subscriptionId && c.ProvisioningStatus != SelbeLix.WAP.VConnect.DataContracts.ResourceGroups.ResourceGroupProvisioningStatus.Deleted).FirstOrDefault();

                    // The template is matched by id alone; whether it may be used by this
                    // subscription is decided by the scope checks in the validation.
                    var resourceTemplateData = context.ResourceTemplates.Where(r => r.Id == input.ResourceTemplateId).FirstOrDefault();

                    // Validation throws InvalidOperationException on the first failed rule, before
                    // any deployment record is written.
                    ValidateTemplateDeployment(subscriptionId, input, context, resourceGroup, resourceTemplateData);

                    DeploymentData deploymentData = await this.DeployResourceTemplateAsync(subscriptionId, input, userInfo, resourceGroup, resourceTemplateData);

                    return deploymentData;
                }
            }
            catch (Exception ex)
            {
                UpdateCallLogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies four rules in order: the group must exist; the group must have no active
        /// deployment; a Tenant-scoped template must belong to this subscription; a
        /// Subscription-scoped template must be linked to it.
        /// </summary>
        private static void ValidateTemplateDeployment(
            string subscriptionId,
            DeployResourceTemplateInput input,
            DataContext.VConnectDataContext dbContext,
            ResourceGroupData resourceGroup,
            ResourceTemplateData resourceTemplateDataV1)
        {
            // A null group means the lookup found no non-deleted group with this name in this
            // subscription.
            if (resourceGroup == null)
            {
                throw new InvalidOperationException(
                    string.Format(ResourceStringDecoder.GetString(690791071), input.ResourceGroupName, subscriptionId));
            }

            // A deployment on this resource group in any of the statuses Created, Assigned, Queued, Running, Retry or Paused
            // blocks a new one; a deployment in any other status does not count, so adding a new
            // status value means deciding whether it belongs in this list.
            var existingDeployments = dbContext.Deployments.Where(d => d.ResourceType == ResourceStringDecoder.GetString(690809512) && d.ResourceId == input.ResourceGroupName && d.OwnerId == subscriptionId
                && ((int)d.Status == (int)SelbeLix.Operations.Common.DeploymentStatus.Created
                || (int)d.Status == (int)SelbeLix.Operations.Common.DeploymentStatus.Running || (int)d.Status == (int)SelbeLix.Operations.Common.DeploymentStatus.Assigned || (int)d.Status == (int)SelbeLix.Operations.Common.DeploymentStatus.Queued || (int)d.Status == (int)SelbeLix.Operations.Common.DeploymentStatus.Retry || (int)d.Status == (int)SelbeLix.Operations.Common.DeploymentStatus.Paused));

            // The query above matches deployments by a fixed resource type, the group name as
            // resource id and the subscription as owner; Any runs it, and one match is enough to
            // block the deployment.
            if (existingDeployments.Any())
            {
                throw new InvalidOperationException(
                    string.Format(ResourceStringDecoder.GetString(690790747), input.ResourceGroupName, subscriptionId));
            }

            // For example, a Tenant-scoped template whose ScopeId is "A", deployed from
            // subscription "B", fails here; with ScopeId "B" the check passes.
            if (resourceTemplateDataV1.Scope == ResourceTemplateScopeType.Tenant && resourceTemplateDataV1.ScopeId != subscriptionId)
            {
                throw new InvalidOperationException(
                    string.Format(ResourceStringDecoder.GetString(690798363), resourceTemplateDataV1.Name, resourceTemplateDataV1.Id, subscriptionId));
            }

            // A Subscription-scoped template is usable only when a SubscriptionResourceTemplates
            // row links this subscription to this template id. A template in any other scope
            // passes the scope checks without a further lookup.
            if (resourceTemplateDataV1.Scope == ResourceTemplateScopeType.Subscription)
            {
                bool selfServiceSubscriptionTemplate = dbContext.SubscriptionResourceTemplates.Any(r => r.SubscriptionId == subscriptionId && r.ResourceTemplateId == input.ResourceTemplateId);
                if (!selfServiceSubscriptionTemplate)
                {
                    throw new InvalidOperationException(
                        string.Format(ResourceStringDecoder.GetString(690798363), resourceTemplateDataV1.Name, resourceTemplateDataV1.Id, subscriptionId));
                }
            }
        }

        /// <summary>
        /// Opens its own data context, separate from the one the validation used, so the new record
        /// is saved through this fresh context.
        /// </summary>
        private async Task<DeploymentData> DeployResourceTemplateAsync(
            string subscriptionId,
            DeployResourceTemplateInput input,
            ConnectedUserInfo userInfo,
            ResourceGroupData resourceGroup,
            ResourceTemplateData resourceTemplateData)
        {
            using (VConnectDataContext context = GetDataContext())
            {
                return CreateDeploymentRecord(subscriptionId, input, userInfo, context, resourceGroup, resourceTemplateData);
            }
        }

        /// <summary>
        /// Builds the stored deployment from the template manifest and the input parameters and
        /// adds it to Deployments. SaveChanges runs before the added entity is returned.
        /// </summary>
        private static DeploymentData CreateDeploymentRecord(
            string subscriptionId,
            DeployResourceTemplateInput input,
            ConnectedUserInfo userInfo,
            VConnectDataContext context,
            ResourceGroupData resourceGroup,
            ResourceTemplateData resourceTemplateData)
        {
            // The manifest is deserialized from the template's stored JSON, and it is this copy,
            // not the stored template, that changes below.
            var rtManifest = resourceTemplateData.ResourceTemplateJson.DeserializeJson<ResourceTemplateManifestV1>();

            JsonParameters paramValues = new JsonParameters();

            foreach (var resource in rtManifest.Resources)
            {
                foreach (var resourceProperty in resource.Properties)
                {
                    if (resourceProperty.Value != null)
                    {
                        // ToList takes the secure values before any of them is changed, so the
                        // query is not enumerated while values are being replaced.
                        foreach (var pval in resourceProperty.Value.GetPropertyValues().Where(p => p.Secure).ToList())
                        {
                            // Null or empty secure values are left as they are, since they have
                            // nothing to protect.
                            if (!string.IsNullOrEmpty(pval.Value))
                            {
                                // Each secure value is replaced in place in the manifest with its
                                // protected form, which is why IsSecureParamsEncrypted is set to
                                // true on the deployment below.
                                pval.Value = WAP.Common.DataProtector.Protect(pval.Value, ResourceStringDecoder.GetString(690804237));
                            }
                        }
                    }
                }
            }

            // When no parameter values are sent, the deployment gets an empty parameter set
            // instead of failing.
            if (input.TemplateParamValues != null)
            {
                foreach (var param in input.TemplateParamValues.Values)
                {
                    paramValues.Add(param.Name, param.Value);
                }
            }

            // The deployment name joins the resource group name and the template name with a
            // separator string.
            ResourceTemplateDeployment deployment =
                new ResourceTemplateDeployment()
                    {
                        SubscriptionId = subscriptionId,
                        Name = input.ResourceGroupName + ResourceStringDecoder.GetString(690798344) + resourceTemplateData.Name,
                        ResourceTemplate = rtManifest,
                        ParameterValues = paramValues,
                        ResourceGroupId = resourceGroup.Id,
                        ResourceGroupName = input.ResourceGroupName,
                        UserEmailId = userInfo.UserId,
                        IsSecureParamsEncrypted = true,
                        ResourceTemplateId = input.ResourceTemplateId
                    };

            // GetDeploymentData turns the deployment into a persistable record, and the owner
            // email is then set from the same user id as UserEmailId.
            var deploymentData = deployment.GetDeploymentData();
            deploymentData.OwnerEmailId = userInfo.UserId;

            // A new DeploymentData copied from the built one is what gets added, and that added
            // entity is returned after SaveChanges, so callers hold the instance that was saved.
            var addedEntity = context.Deployments.Add(new DeploymentData(deploymentData));
            context.SaveChanges();
            return addedEntity;
        }

        #endregion
        #endregion

        // GET api/tenant/GetResourceTemplates/subid
        [HttpGet]
        [SelbeLix.Api.CallLog]
        public List<ResourceTemplateInfo> GetResourceTemplates(string subscriptionId)
        {
            // Lists templates scoped only to this tenant's subscription, wrapped as
            // ResourceTemplateInfo.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690787171));

            try
            {
                // When the database setting is not valid, the method returns null without writing
                // a failure status to the call log.
                if (!RepositoryFactory.ValidateDbSetting())
                {
                    return null;
                }

                List<ResourceTemplateInfo> templateInfo = new List<ResourceTemplateInfo>();

                using (VConnectDataContext context = this.GetDataContext())
                {
                    // ToList materializes the templates while the context is still open, because
                    // the loop and the return both come after that point.
                    var tenantOnlyResourceTemplates = context.GetTenantOnlyResourceTemplates(subscriptionId).ToList();

                    foreach (var data in tenantOnlyResourceTemplates)
                    {
                        templateInfo.Add(new ResourceTemplateInfo(data));
                    }
                }

                return templateInfo;
            }
            catch (Exception ex)
            {
                // A failure is logged and the method falls through to return null, as the other
                // read actions in this controller do.
                UpdateCallLogMessageStatus(string.Format(ResourceStringDecoder.GetString(690787142), ex.Message));
            }
            return null;
        }
    }
}
