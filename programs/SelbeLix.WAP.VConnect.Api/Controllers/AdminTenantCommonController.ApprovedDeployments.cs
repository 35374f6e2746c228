/*
 * Turns an approved deployment request into a stored deployment record for its subscription.
 * DeployApprovedDeploymentRequest loads the request and checks the caller's access, the
 * resource-group lock and the request status. It then builds deployment data in a form that
 * depends on the request type. SaveDeploymentData persists that data and links it to the request.
 * For workflow-operation requests, ExecuteWorkflowOperationAsync also posts a VM configuration
 * built from the request's template to the platform. All database work runs in one data context,
 * and only the single SaveChanges inside SaveDeploymentData commits it.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using System;
using System.Data.Entity;
using System.Linq;
using System.Management.Automation;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Trisul.Workflows.RequestManagement.Data.Approval;
using Trisul.Workflows.RequestManagement.Data.Enums;
using Trisul.Workflows.RequestManagement.Service.Contracts.Models;
using Trisul.Workflows.Contracts.Models.RequestForm;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using DeploymentRequestStatus = SelbeLix.Operations.Common.DeploymentRequestStatus;
using Trisul.Workflows.RequestManagement.Shared.Code;
using Trisul.Workflows.Contracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows;
using System.Text.RegularExpressions;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        /// <summary>
        /// Returns the request's existing deployment if it is already past approval; otherwise it
        /// builds, saves and returns a new one. userId may be null or empty, in which case the
        /// request's creator is used as owner.
        /// </summary>
        public virtual DeploymentData DeployApprovedDeploymentRequest(string subscriptionId, DeployDeploymentRequestInput input, string userId)
        {
            using (var context = GetDataContext())
            {
                // Single throws when no request has that Id. Deployment is included so that the
                // early return below can hand back the linked deployment.
                var deploymentRequest = context.DeploymentRequests.Include(x => x.Deployment).
                    Single(a => a.Id == input.DeploymentRequestId);
                
                // A non-admin asking for a request from another subscription gets the same "does
                // not exist" error as for a missing request.
                if (!IsAdmin && deploymentRequest.SubscriptionId != subscriptionId)
                {
                    throw new InvalidOperationException($"Deployment Request {deploymentRequest.Name}({deploymentRequest.Id}) under subscription {subscriptionId} does not exist");
                }
                
                // The group is first found by Id to get its name. The second query then only
                // accepts a group with that name in the request's subscription whose status is
                // Available; otherwise resourceGroup is null.
                var resourceGroupName = context.ResourceGroups.FirstOrDefault(x => x.Id == deploymentRequest.ResourceGroupId)?.Name;
                var resourceGroup = context.ResourceGroups.FirstOrDefault(x =>
                    x.SubscriptionId == deploymentRequest.SubscriptionId && x.Name == resourceGroupName &&
                    (int)x.ProvisioningStatus == (int)ResourceGroupProvisioningStatus.Available);

                // Admins skip both the existence check and the access check, so resourceGroup can
                // still be null further down. That is why later uses read it through ?. or a null
                // test.
                if (!IsAdmin)
                {
                    if (resourceGroup == null)
                    {
                        throw new InvalidOperationException($"Resource Group {resourceGroupName} under subscription {deploymentRequest.SubscriptionId} could not be found");    
                    }
                    CheckIfUserHasAccess(context, subscriptionId, resourceGroup.Id);
                }

                // Unless parallel deployments are enabled, any ResourceGroup-type deployment with
                // this group name in one of six active states blocks the call. The six states are
                // Created, Running, Assigned, Queued, Retry and Paused. This check runs before the
                // status test, so a locked group throws even for a request that has already
                // finished.
                if (!context.IsAllowParallelDeploymentForDeploymentRequest() &&
                    context.Deployments.Any(x => x.ResourceType == "ResourceGroup" && x.ResourceName == resourceGroupName &&
                                     ((int)x.Status == (int)DeploymentStatus.Created || (int)x.Status == (int)DeploymentStatus.Running || (int)x.Status == (int)DeploymentStatus.Assigned || (int)x.Status == (int)DeploymentStatus.Queued || (int)x.Status == (int)DeploymentStatus.Retry || (int)x.Status == (int)DeploymentStatus.Paused)))
                {
                    throw new InvalidOperationException($"Resource Group {resourceGroupName} under subscription {deploymentRequest.SubscriptionId} is locked currently");
                }

                // These four statuses return the already linked deployment with no changes saved.
                // That deployment can be null if none was ever attached.
                if (deploymentRequest.Status == DeploymentRequestStatus.Deploying ||
                    deploymentRequest.Status == DeploymentRequestStatus.DeployedSuccessfully ||
                    deploymentRequest.Status == DeploymentRequestStatus.Rejected ||
                    deploymentRequest.Status == DeploymentRequestStatus.Closed)
                {
                    return deploymentRequest.Deployment;
                }

                // Only plain deployment requests must be WaitingForApproval here. Other types
                // continue from any status not handled above.
                if (deploymentRequest.Type == RequestType.DeploymentRequest &&
                    deploymentRequest.Status != DeploymentRequestStatus.WaitingForApproval)
                {
                    throw new InvalidOperationException($"Deployment Request {deploymentRequest.Name}({deploymentRequest.Id}) status {deploymentRequest.Status} must be WaitingApproval under subscription {subscriptionId}");
                }

                // This change is only in memory until SaveChanges in SaveDeploymentData commits it
                // together with the new deployment.
                deploymentRequest.Status = DeploymentRequestStatus.Deploying;
                userId = String.IsNullOrEmpty(userId) ? deploymentRequest.CreatedBy : userId;

                // Requests without a type are handled as plain deployment requests. Type.Value in
                // the switch throws if Type has no value at all.
                if (deploymentRequest.Type == RequestType.None)
                {
                    deploymentRequest.Type = RequestType.DeploymentRequest;
                }

                // If the type matches no case, this unsaved empty object is what gets returned.
                DeploymentData deploymentdata = new DeploymentData();

                switch (deploymentRequest.Type.Value)
                {
                    case RequestType.ServiceRequest:
                        // The template is read once to get its connection fields and command
                        // parameters. It is then rebuilt from the raw JSON together with the
                        // request's user, subscription, Id and encryption flag.
                        var template = JsonConvert.DeserializeObject<BaseConnectionOperationTemplate>(deploymentRequest.DeploymentTemplateJson);
                        var commandParams = template.CommandParams;

                        var deporovider = new BaseConnectionOperationTemplate(deploymentRequest.DeploymentTemplateJson,
                                    userId,
                                    deploymentRequest.SubscriptionId,
                                    template.PlatformConnectionId,
                                    template.ConnectionType,
                                    deploymentRequest.Id,
                                    commandParams,
                                    deploymentRequest.IsEncrypted);

                        deploymentdata = SaveDeploymentData(userId, context, deploymentRequest, deporovider.GetDeploymentData());
                        break;
                    case RequestType.WorkFlowOperationRequest:
                        // The workflow name is the second underscore-separated part of the request
                        // name. For example, "req_CreateVm_7" gives "CreateVm". A name with no
                        // underscore throws IndexOutOfRangeException.
                        var workflowName = deploymentRequest.Name.Split('_')[1];
                        WorkFlowOperation workFlowOperation = context.GetWorkFlowOperationByName(workflowName);
                        var task = ExecuteWorkflowOperationAsync(workFlowOperation.Operation, deploymentRequest.DeploymentTemplateJson);

                        // The stored record reuses the request's template JSON as the resource
                        // template. It carries the creator's annotation properties but, unlike the
                        // DeploymentRequest case, sets no VM duration or parameter values.
                        var wapworkflowDeployment = new ResourceTemplateDeployment
                        {
                            DeploymentRequestId = deploymentRequest.Id,
                            Name = deploymentRequest.Name,
                            SubscriptionId = deploymentRequest.SubscriptionId,
                            IsSecureParamsEncrypted = deploymentRequest.IsEncrypted,
                            UserEmailId = userId,
                            ResourceGroupName = resourceGroup?.Name,
                            UserDetailsParamValues = GetUserAnnotationProperties(deploymentRequest.CreatedBy, context),
                            ResourceTemplate = JsonConvert.DeserializeObject<ResourceTemplateManifestV1>(deploymentRequest.DeploymentTemplateJson)
                        };

                        deploymentdata = SaveDeploymentData(userId, context, deploymentRequest,  wapworkflowDeployment.GetDeploymentData());
                        break;
                    case RequestType.DeploymentRequest:
                        var resourceTemplateManifestV1
                            = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(deploymentRequest.DeploymentTemplateJson);
                        // An empty parameter set is used, so values come from the template itself.
                        var parameterValues = new JsonParameters();
                        // The name is prefixed with the group: group "rg1" and request "web" give
                        // "rg1/web". Without a group it is just "web".
                        var name = $"{(resourceGroup != null ? $"{resourceGroup.Name}/" : String.Empty)}{deploymentRequest.Name}";
                        var resourceTemplateDeployment = new ResourceTemplateDeployment
                        {
                            SubscriptionId = deploymentRequest.SubscriptionId,
                            Name = name,
                            ResourceTemplate = resourceTemplateManifestV1,
                            ParameterValues = parameterValues,                            
                            ResourceGroupName = resourceGroup?.Name,
                            UserEmailId = userId,
                            DeploymentRequestId = deploymentRequest.Id,
                            IsSecureParamsEncrypted = deploymentRequest.IsEncrypted,
                            UserDetailsParamValues = GetUserAnnotationProperties(deploymentRequest.CreatedBy, context),
                            VMDuration = GetRequestFormValidDays(deploymentRequest.Id, context)
                        };

                        deploymentdata = SaveDeploymentData(userId, context, deploymentRequest, resourceTemplateDeployment.GetDeploymentData());
                        break;
                    case RequestType.BlueprintDeploy:
                    case RequestType.BlueprintAssemble:
                    case RequestType.BlueprintPublish:
                        // Blueprint payloads are complete serialized DeploymentData, so they are
                        // saved as they are after decryption when the request is flagged
                        // encrypted.
                        var deploymentjson = deploymentRequest.DeploymentTemplateJson;
                        if (deploymentRequest.IsEncrypted)
                        {
                            deploymentjson = DataProtector.Unprotect(deploymentjson, "<data-protection-key>");
                        }
                        var deployment = CustomJsonSerializer.DeserializeJson<DeploymentData>(deploymentjson);
                        deploymentdata = SaveDeploymentData(userId, context, deploymentRequest, deployment);
                        break;
                }
                return deploymentdata;
            }
        }

        /// <summary>
        /// Sets the owner on the incoming data, adds a new DeploymentData entity built from it, and
        /// links that entity to the request. SaveChanges then commits the new row and any pending
        /// changes to the request, such as its status. The tracked entity that was added is what
        /// gets returned.
        /// </summary>
        private static DeploymentData SaveDeploymentData(string userEmailId, VConnectDataContext context,
            DeploymentRequestData deploymentRequest, IDeploymentData deploymentData)
        {
            deploymentData.OwnerEmailId = userEmailId;
            var addedDeploymentData = context.Deployments.Add(new DeploymentData(deploymentData));
            deploymentRequest.Deployment = addedDeploymentData;
            context.SaveChanges();
            return addedDeploymentData;
        }

        /// <summary>
        /// Only ResourceGroupCreateVM does any work. Every other operation falls through to an
        /// empty result without a remote call.
        /// </summary>
        private async Task<CustomCommandResultOut> ExecuteWorkflowOperationAsync(WorkFlowOperationsEnum workFlowOperationsEnum, string deploymentRequestdeploymentTemplateJson)
        {
            switch (workFlowOperationsEnum)
            {
                case WorkFlowOperationsEnum.ResourceGroupCreateVM:
                    ResourceTemplateManifestV1 resourceTemplateManifestV1 = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(deploymentRequestdeploymentTemplateJson);
                    // The platform's provider type chooses which VM resource in the template
                    // supplies the boundary, pool and property values.
                    var platformType = resourceTemplateManifestV1.ResourceTemplateData.Resources.Platform.ProviderType;
                    var resource = resourceTemplateManifestV1.ResourceTemplateData.GetVmResource(platformType);
                    var defaultVariables = resourceTemplateManifestV1.ResourceTemplateData.ParametersSchema.DefaultVariables;
                    var customCommandParameters = new CustomCommandParameters
                    {
                        Name = SelbeLix.WAP.Common.VConnect.Constants.SelbeLixVmConfigName,
                        PlatformType = platformType,
                        DefaultParameters = defaultVariables,
                        OperationalBoundaryId = resource.OperationalBoundaryId,
                        ResourcePoolId = resource.ResourcePoolId,
                        Parameters = resource.Properties
                    };
                    string vmConfigName;
                    if (resourceTemplateManifestV1.ResourceTemplateData.ParametersSchema.Parameters.
                        TryGetValue(SelbeLix.WAP.Common.VConnect.Constants.VmConfigName, out IResourceDefProperty resourceDefProperty))
                    {
                        if (resourceDefProperty != null)
                        {
                            var value = resourceDefProperty.DefaultValue;
                            // DefaultValue is converted with ToString, so a property with a null
                            // default throws here.
                            vmConfigName = value.ToString();
                            customCommandParameters.Name = vmConfigName;
                        }
                    }
                    customCommandParameters.Name = SelbeLix.WAP.Common.VConnect.Constants.SelbeLixVmConfigName;

                    // The payload copies the platform type, default variables and resource
                    // properties from the command parameters. Its Description is the default value
                    // of the metadata-key parameter when that parameter exists and is non-null.
                    var data = new CustomCommandParametersDataWithNameValue();
                    if (resourceTemplateManifestV1.ResourceTemplateData.ParametersSchema.Parameters.TryGetValue(
                            SelbeLix.WAP.Common.VConnect.Constants
                                .SelbeLixVmConfigMetadataKeyName,
                            out IResourceDefProperty idefProperty))
                    {
                        if (idefProperty != null)
                        {
                            var value = idefProperty.DefaultValue;
                            data.Description = value.ToString();
                        }
                    }

                    data.PlatformType = customCommandParameters.PlatformType;
                    data.DefaultParameters = customCommandParameters.DefaultParameters;
                    data.Parameters = customCommandParameters.Parameters;

                    if (resourceTemplateManifestV1.ResourceTemplateData.ParametersSchema.Parameters.
                        TryGetValue(SelbeLix.WAP.Common.VConnect.Constants.SelbeLixVmConfigMetadataKeyName, out IResourceDefProperty resourceDefProperty1))
                    {
                        if (resourceDefProperty1 != null)
                        {
                            var value = resourceDefProperty1.DefaultValue;
                            data.Description = value.ToString();
                        }
                    }
                    // Name here is whatever customCommandParameters.Name holds, which at this
                    // point is the SelbeLixVmConfigName constant. StepId 0 and StepName "CreateVm"
                    // are fixed for this operation.
                    var vmConfigDataInfo = new VMConfigDataInfo
                    {
                        Name = customCommandParameters.Name,
                        OperationId = CustomCommandOperationId.AddVmConfig,
                        Parameters = data,
                        StepId = 0,
                        StepName = "CreateVm"
                    };
                    // The configuration is posted to the platform's default VM-config path, and
                    // the deserialized response is the method's result.
                    var customCommandOut = await PostAsJsonAsync<CustomCommandResultOut>(SelbeLix.WAP.Common.VConnect.Constants.SelbeLixVmConfigName,
                        vmConfigDataInfo, $"{RestApiConstantPaths.PlatformVmConfigDefaultUrlPath}");

                    return customCommandOut;
            }

            // Reached only for operations the switch does not handle.
            return new CustomCommandResultOut();
        }
    }
}
