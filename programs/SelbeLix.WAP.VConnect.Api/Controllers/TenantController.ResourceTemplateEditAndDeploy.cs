/*
 * Edits and deploys tenant resource templates within one subscription, and lists that
 * subscription's deployments. Each public method writes the subscription and a method label to the
 * call log before doing anything else. The edit path checks the license, rejects a duplicate name,
 * and loads the template by id. It then either rewrites the stored manifest JSON itself or hands
 * the change to UpdateArmTemplate, depending on the template type. The deploy path checks that the
 * subscription may use the template and resolves the Azure connection and resource group, then
 * saves a new deployment record built from a DeployGeneralArmTemplate operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using CodedOperationTemplates = SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Only templates scoped to this subscription can be edited. Platform-scoped templates, or
        /// templates of another subscription, fall into the not-found error.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateResourceTemplateProperties
        (ResourceTemplateEditInput resourceTemplateEditInput, string subscriptionId)
        {
            try
            {
                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690796915));
                VConnectLicenseManager.CheckLicenseViolations();
                VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));
                using (var ctx = GetDataContext())
                {
                    // This check runs before the template is looked up, so a name clash is
                    // reported even when the id does not exist. Only other templates in the same
                    // subscription count, so the template keeping its own name passes.
                    if (ctx.ResourceTemplates.Any(rt => rt.Name == resourceTemplateEditInput.Name && rt.Id != resourceTemplateEditInput.ResourceTemplateId
                    && ((int)rt.Scope == (int)ResourceTemplateScopeType.Subscription) && (rt.ScopeId == subscriptionId)))
                    {
                        throw new Exception(ResourceStringDecoder.GetString(690814602));
                    }
                    var resourceTemplate = ctx.ResourceTemplates.FirstOrDefault(rt =>
                    rt.Id == resourceTemplateEditInput.ResourceTemplateId &&
                    (int)rt.Scope == (int)ResourceTemplateScopeType.Subscription && rt.ScopeId == subscriptionId);

                    // A null here means the id is missing or belongs to another scope. Both cases
                    // throw the same error from the else branch.
                    if (resourceTemplate != null)
                    {
                        switch (resourceTemplate.TemplateType)
                        {
                            case ResourceTemplateType.ArmTemplate:
                                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690796886));
                                // A null or empty JSON string means a rename only. Otherwise the
                                // incoming manifest replaces the stored one.
                                if (!string.IsNullOrEmpty(resourceTemplateEditInput.ResourceTemplateJson))
                                {
                                    var onePointSevenManifestExisting = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(resourceTemplate.ResourceTemplateJson);
                                    var onePointSevenManifestToBeUpdated = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(resourceTemplateEditInput.ResourceTemplateJson);
                                    // The stored manifest is only parsed to be passed to these
                                    // helpers alongside the incoming one. Only the incoming
                                    // manifest is serialised and saved, so whatever the helpers
                                    // set on it is what persists.
                                    ResourceTemplatesService.UpdateExistingSecureStringParams(onePointSevenManifestToBeUpdated, onePointSevenManifestExisting);
                                    ResourceTemplatesService.UpdateTemplateResourceProperties(onePointSevenManifestToBeUpdated, onePointSevenManifestExisting);
                                    // Here a missing input name falls back to the name inside the
                                    // incoming manifest. The database row keeps its stored name,
                                    // so the two names can differ.
                                    onePointSevenManifestToBeUpdated.Name = resourceTemplateEditInput.Name ?? onePointSevenManifestToBeUpdated.Name;
                                    resourceTemplate.Name = resourceTemplateEditInput.Name ?? resourceTemplate.Name;
                                    resourceTemplate.ResourceTemplateJson = ResourceTemplatesService.GetResourceTemplateJson(onePointSevenManifestToBeUpdated);
                                }
                                else
                                {
                                    var existingTemplateManifest = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(
                                                                                resourceTemplate.ResourceTemplateJson);
                                    // On the rename-only path, the manifest name falls back to the
                                    // stored row name instead. This keeps the row and its JSON in
                                    // step.
                                    existingTemplateManifest.Name = (resourceTemplateEditInput.Name ?? resourceTemplate.Name);
                                    resourceTemplate.Name = resourceTemplateEditInput.Name ?? resourceTemplate.Name;
                                    resourceTemplate.ResourceTemplateJson = ResourceTemplatesService.GetResourceTemplateJson(existingTemplateManifest);
                                }
                                // Nothing is written until both the name and the JSON have been
                                // set on the tracked entity, so they are saved together.
                                ctx.SaveChanges();
                                break;
                            case ResourceTemplateType.AzureResourceManager:
                                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690796857));
                                // The null-conditional operator leaves paramDef null when no
                                // parameter definition is returned, rather than throwing.
                                var paramDef = ParamDefHelper.GetParamDef(resourceTemplateEditInput.TemplateParametersJson)?.GetParametersList();
                                var armTemplateInput = new ArmTemplateInput
                                {
                                    Name = resourceTemplateEditInput.Name,
                                    TemplateJson = resourceTemplateEditInput.ResourceTemplateJson,
                                    TemplateParameters = paramDef
                                };
                                // This branch does not call ctx.SaveChanges. Persistence for these
                                // templates is left entirely to UpdateArmTemplate.
                                await UpdateArmTemplate(subscriptionId, resourceTemplateEditInput.ResourceTemplateId, armTemplateInput);
                                break;
                            default:
                                // Any other template type, such as a core template, cannot be
                                // edited here and ends in the catch block below.
                                throw new NotSupportedException(string.Format(ResourceStringDecoder.GetString(690795804), resourceTemplate.TemplateType));
                        }
                    }
                    else
                        throw new Exception(string.Format(ResourceStringDecoder.GetString(690796801), resourceTemplateEditInput.ResourceTemplateId));
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the duplicate-name and not-found cases, is written to
                // the call log and then passed on to the caller.
                UpdateCallLogMessageStatus(string.Format(ResourceStringDecoder.GetString(690797049), ex.Message));
                throw;
            }
        }
        /// <summary>
        /// Nothing is awaited, so the filtered list is built synchronously and returned as an
        /// already completed task.
        /// </summary>
        public async System.Threading.Tasks.Task<List<DeploymentInfoOut>> GetDeploymentsAsync(string subscriptionId, GetDeploymentInput filter)
        {
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, ResourceStringDecoder.GetString(690796978));
            return GetDeploymentData(filter);
        }
        /// <summary>
        /// Saves a deployment record and returns it, but does not execute the deployment; running
        /// it is left to the caller. Failures in GetResourceGroup, the scope checks or the Single
        /// lookup surface as exceptions.
        /// </summary>
        public async Task<DeploymentData> DeployResourceTemplateAsync(string subscriptionId,
            DeployResourceTemplateInput deployInput, int connectionId, long resourceGroupId, string selectedLocation, ConnectedUserInfo connectedUserInfo, string deploymentName)
        {
            using (var ctx = GetDataContext())
            {
                // First confirm that the input resource group belongs to the input tenant
                var resourceGroupData = GetResourceGroup(subscriptionId, resourceGroupId, ctx);

                // Template scope is checked separately from the resource group. A valid group does
                // not grant access to a template of another subscription.
                var resourceTemplate = ctx.GetResourceTemplate(deployInput.ResourceTemplateId);

                if ((resourceTemplate.Scope == ResourceTemplateScopeType.Subscription) && (resourceTemplate.ScopeId != subscriptionId))
                {
                    throw new InvalidOperationException(string.Format(ResourceStringDecoder.GetString(690798363)
                    , resourceTemplate.Name, resourceTemplate.Id, subscriptionId));
                }
                // A platform-wide template needs an explicit assignment row for this subscription.
                // Without one it fails with the same message as a foreign subscription template.
                if (resourceTemplate.Scope == ResourceTemplateScopeType.Platform)
                {
                    var exist = ctx.SubscriptionResourceTemplates.Any(t => t.SubscriptionId == subscriptionId
                    && t.ResourceTemplateId == deployInput.ResourceTemplateId);
                    if (!exist)
                    {
                        throw new InvalidOperationException(string.Format(ResourceStringDecoder.GetString(690798363)
                    , resourceTemplate.Name, resourceTemplate.Id, subscriptionId));
                    }
                }

                //Validate the JSON
                //core templates are saved in-place in it's pre-processed format
                //hence skip the validation for the same
                if (resourceTemplate.TemplateType != ResourceTemplateType.CoreTemplate)
                {
                    //V1 templates uploaded via file need to be PreProcessed
                    AzureVmTemplateParamDefHelper.GetArmTemplateParamDefFromJson(resourceTemplate.ResourceTemplateJson);
                }
                var jparams = new JsonParameters();
                // The values are copied by name into the parameter set passed to the ARM operation
                // below.
                foreach (var val in deployInput.TemplateParamValues.Values)
                {
                    jparams.Add(val.Name, val.Value);
                }
                //Get the Azure Connection details
                PlatformConnectionData pc = ctx.PlatformConnections.Single(c => c.ConnectionId == connectionId);
                AzureConnection azureConnection = new AzureConnection(pc);
                // Deciding this before building rgName controls whether a user-supplied resource
                // group name is honoured at all.
                var isExclusiveAzureSubscription = IsAzureSubscriptionExclusiveToTenant(pc, subscriptionId);
                string rgName = deployInput.ResourceGroupName;
                //if location is null select the default one
                var location = selectedLocation ?? azureConnection.DefaultLocation;

                //If its shared subscription or empty resourcegroupname, nothing was passed by the user to the deployInput.
                if (isExclusiveAzureSubscription == false || string.IsNullOrWhiteSpace(deployInput.ResourceGroupName))
                {
                    // The user's name is kept only for an exclusive Azure subscription with a
                    // non-blank name. Otherwise the name is derived: subscription "s1" and
                    // location "eastus" give "s1", the decoded separator, then "eastus". A blank
                    // selectedLocation makes it fall back to the connection's default location.
                    rgName = subscriptionId + ResourceStringDecoder.GetString(690795599) + location;
                }

                // Every occurrence of the decoded substring is stripped, whether the name was
                // supplied or derived.
                rgName = rgName.Replace(ResourceStringDecoder.GetString(690795591), string.Empty);
                //Start validating the ResourceGroup
                //Sync with the AzureRG and save it in Database if it doesnt exist.
                //VM deployment weill fail if resourcegroup is non-existing in AzurePlatform.

                var rg = await CreateAzureResourceGroup(azureConnection, rgName,
                    location, subscriptionId, connectedUserInfo.UserId, resourceGroupData.Id);

                // The location returned by CreateAzureResourceGroup replaces the requested one.
                // This keeps the deployment in the same region as the group it targets.
                location = rg.Location;
                // The tenant resource group id goes to the operation, while the group creation
                // above receives resourceGroupData.Id from the ownership lookup.
                var armRtConsumer = new CodedOperationTemplates.DeployGeneralArmTemplate(connectionId, subscriptionId,
                    connectedUserInfo.UserId, rgName,
                    resourceGroupId, location, false, deploymentName, resourceTemplate.ResourceTemplateJson, jparams, null);
                var deploymentData = armRtConsumer.GetDeploymentData();

                //DeploymentName is normally generated during Deployment.Execute()
                //Since the resource details is saved prior to executing the deployment operation, it is set here
                deploymentData.DeploymentName = deploymentName;
                deploymentData.OwnerEmailId = connectedUserInfo.UserId;
                // The entity returned by Add is the one tracked by the context. After SaveChanges
                // it carries any values the database assigns, which is why this object, not
                // deploymentData, is returned.
                var deployment = ctx.Deployments.Add(new DeploymentData(deploymentData));


                ctx.SaveChanges();
                return deployment;
            }

        }
    }
}
