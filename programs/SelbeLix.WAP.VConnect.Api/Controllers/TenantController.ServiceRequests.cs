/*
 * Tenant endpoints that turn a resource command into a service request, edit its parameters
 * afterwards and report its request-form state. CreateServiceRequest finalizes the command's
 * parameter values, merges in custom connection parameters and protects secure strings with
 * DataProtector. It wraps everything in a one-step operation template and stores it as a
 * DeploymentRequestData row. A request that needs no approval is deployed at once; otherwise a
 * request-management workflow is created when both the workflow license feature and the database
 * setting allow it. UpdateServiceRequest repeats the parameter steps on a stored request and
 * returns its state through BuildServiceRequestResult, which adds attachment details only when a
 * workflow exists.
 */
using SelbeLix.Api;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.ServiceRequests;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Trisul.Workflows.Contracts.Models.Common;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using WebAPI.OutputCache;
using System.Web;
using System.Web.Http;
using Trisul.Workflows.RequestManagementService;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;
using ParamVal = SelbeLix.WAP.Common.ParamVal;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// The steps run in this order: license checks, command lookup, connection link check,
        /// workflow definition check, parameter finalizing, then a save before either deployment or
        /// workflow creation.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetDeploymentRequests", typeof(TenantController))]
        public CreateServiceRequestResult CreateServiceRequest(string subscriptionId,
            ServiceRequestInput input)
        {
            try
            {
                VConnectLicenseManager.CheckLicenseViolations();
                VConnectLicenseManager.CheckFeatureValidity(FeatureEditions.StatusEnabled);

                var cInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

                using (var db = GetDataContext())
                {
                    var serviceResourceCommand = db.GetResourceCommand(input.CommandId);

                    var connectionType = serviceResourceCommand.ConnectionType;

                    // The subscription must still be linked to the command's platform connection.
                    // A removed link blocks the request.
                    var anyRecordExists = db.SubscriptionConnections.Any(x => 
                        x.SubscriptionId == subscriptionId &&
                        x.ConnectionId == serviceResourceCommand.ConnectionId);

                    if (!anyRecordExists)
                    {
                        throw new InvalidOperationException("The provider has deleted the platform connection configuration for this command. You cannot deploy this service.");
                    }



                    if (serviceResourceCommand.ConnectionType == SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.Custom)
                    {
                        // Commands on a custom connection are also checked against the license
                        // quota, using the number of enabled custom commands.
                        VConnectLicenseManager.CheckXaaSConnectionCommandCountQuota(db.GetEnabledCommandsCount(SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.Custom));
                    }
                    // When request-management workflows are on and the command needs approval, a
                    // workflow definition is required.
                    if (db.IsRequestManagementWorkflowsEnabled() && serviceResourceCommand.IsApprovalRequired)
                    {
                        var isWorkflowDefinitionMissing = input.WorkflowDefinitionId == 0;
                        if (!isWorkflowDefinitionMissing)
                        {
                            string isUseSystemFlow = serviceResourceCommand.GetCustomProperty(PersistenceConstants.IS_USE_SYSTEM_FLOW);
                            // The definition counts as missing if its id is 0, or if the command's
                            // system-flow property is present and parses to 0. An id of 5 with the
                            // property absent passes.
                            isWorkflowDefinitionMissing = (isUseSystemFlow != null) && (isUseSystemFlow.TryParseInt() == 0);
                        }
                        if (isWorkflowDefinitionMissing)
                        {
                            string opErrorMessage = String.Format(SelbeLix.WAP.VConnect.Api.CatalogServiceResources.CatalogService.SERVICE_WITH_REQEST_MGMT_DEF_ID_ZERO_ERROR_FORMAT, serviceResourceCommand.DisplayName);
                            EventLogLogger.LogError(opErrorMessage);
                            throw new SelbeLixOpError(opErrorMessage);
                        }
                    }

                    // Produces the final parameter list from the caller's values and the command's
                    // stored definitions, taking into account whether those definitions are
                    // encrypted.
                    var paramValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(new VMCustomCommandInput { CommandId = input.CommandId, ParamValues = input.ParamValues }, serviceResourceCommand.ParamDefJson, serviceResourceCommand.IsEncrypted);
                    if (connectionType == ConnectionTypeEnum.Custom)
                    {
                        var platfromConnectionData = db.GetPlatformConnectionData(serviceResourceCommand.ConnectionId);
                        var connectionInDetails = new CustomConnectionIn(platfromConnectionData);

                        //adding all the parms of connection to additional parms of createVM
                        var lstParams = connectionInDetails.Parameters;
                        // Connection parameters only fill gaps. A name that is already present,
                        // compared ignoring case, keeps the caller's value, so an input Region
                        // blocks a connection parameter named region.
                        foreach (var param in lstParams)
                        {
                            if (!paramValues.Values.Exists(item => string.Equals(item.Name, param.Name, StringComparison.OrdinalIgnoreCase)))
                            {
                                paramValues.Values.Add(param);
                            }
                        }
                    }
                    // Runs after the merge, so secure strings that came from the connection are
                    // protected too. Empty values are left as they are.
                    foreach (var param in paramValues.Values)
                    {
                        if (param.Type == Parameter.SecureStringType && !string.IsNullOrEmpty(param.Value))
                        {
                            param.Value = DataProtector.Protect(param.Value, VConnectConstants.ProtectPurpose.ResourceCommandsProtectKey);
                        }
                    }
                    var templateItems = new List<OperationTemplateItem>();
                    string rcFilePath = String.Empty;
                    // The request is a single API-call step for the resource command provider,
                    // attempted at most once.
                    var templateItem = new OperationTemplateItem
                    {
                        Name = PersistenceConstants.INVOKE_RESOURCE_COMMAND_OPERATION,
                        Desc = input.Name,
                        Label = input.Name,
                        MaxRetryAttempts = 1,
                        Type = OperationTemplateItemType.ApiCall,
                        Provider = PersistenceConstants.RESOURCE_COMMAND_PROVIDER_NAME
                    };
                    // The step's parameters tell the provider which subscription, connection,
                    // command, script and requesting user to use at run time.
                    templateItem.Params.AddOrUpdate(PersistenceConstants.SUBSCRIPTION_ID_PARAM_NAME, subscriptionId);
                    templateItem.Params.AddOrUpdate(PersistenceConstants.CONNECTION_ID_PARAM_NAME, serviceResourceCommand.ConnectionId.ToString());
                    templateItem.Params.AddOrUpdate(PersistenceConstants.CONNECTION_TYPE_PARAM_NAME, connectionType.ToString());
                    templateItem.Params.AddOrUpdate(PersistenceConstants.COMMAND_ID_PARAM_NAME, serviceResourceCommand.CommandId.ToString());
                    templateItem.Params.AddOrUpdate(PersistenceConstants.COMMAND_SCRIPT_PATH_PARAM_NAME, serviceResourceCommand.ScriptPath);
                    templateItem.Params.AddOrUpdate(PersistenceConstants.REQUEST_MANAGEMENT_USERId_PARAM_NAME, cInfo.UserId);

                    templateItems.Add(templateItem);
                    // Container commands also pass their script path as the template's rcFilePath.
                    // Other command types leave it empty.
                    if (serviceResourceCommand.Type == ResourceCommandType.Container)
                    {
                        rcFilePath = serviceResourceCommand.ScriptPath;
                    }


                    // The template holds the finalized parameter values and the step list, and its
                    // string form becomes the request's DeploymentTemplateJson.
                    var baseTemplate =
                        new BaseConnectionOperationTemplate(subscriptionId, cInfo?.UserId, serviceResourceCommand.ConnectionId,
                            connectionType.ToString(), input.Name, templateItems, paramValues, true, null,
                            rcFilePath);

                    // An unknown resource group name leaves ResourceGroupId null instead of
                    // failing.
                    var resourceGroup = db.ResourceGroups.FirstOrDefault(x => x.Name == input.ResourceGroupName && x.SubscriptionId == subscriptionId);

                    var requestData = new DeploymentRequestData
                    {
                        Name = input.Name,
                        DeploymentTemplateJson = baseTemplate.ToString(),
                        SubscriptionId = subscriptionId,
                        Type = RequestType.ServiceRequest,
                        CreatedBy = cInfo?.UserId,
                        CreatedDateTime = DateTime.UtcNow,
                        UpdatedDateTime = DateTime.UtcNow,
                        ResourceGroupId = resourceGroup?.Id,
                        IsAutoDeployOnApproval = serviceResourceCommand.IsAutoDeployOnApproval,
                        IsEncrypted = true //1.0.10 Db stores entire datatemplate as encypted date. Generate encrypted data. This flow is for further backward comp.
                    };

                    // Saving here assigns the request Id, which both the immediate deployment and
                    // the workflow input need.
                    var serviceRequestData = db.DeploymentRequests.Add(requestData);
                    db.SaveChanges();

                    var createServiceRequestResult = new CreateServiceRequestResult();

                    // Without approval the request is deployed at once. The second save then
                    // persists any changes tracked by this context, and only DeploymentRequestId
                    // is set in the result.
                    if (!serviceResourceCommand.IsApprovalRequired)
                    {
                        //if approval is not required then directly deploy the deployment request.
                        var deployRequestInput = new DeployDeploymentRequestInput
                        {
                            DeploymentRequestId = serviceRequestData.Id,
                        };
                        var deployment = DeployApprovedDeploymentRequest(subscriptionId, deployRequestInput, cInfo.UserId);
                        db.SaveChanges();
                        createServiceRequestResult.DeploymentRequestId = deployment.DeploymentRequestId;
                        return createServiceRequestResult;
                    }
                    //call request management workflow service for creating request form
                    if ((VConnectLicenseManager.IsFeatureEnabled(FeatureEditions.WorkflowsSupportEnabled))
                        && db.IsRequestManagementWorkflowsEnabled())
                    {
                        // Reached only for approval-required requests when both the license
                        // feature and the database setting are on. If either is off, the result is
                        // returned with no ids set.
                        var createWorkflowInput = new CreateRequestWorkflowInput
                        {
                            SubscriptionId = subscriptionId,
                            WorkflowDefinitionId = input.WorkflowDefinitionId,
                            DeploymentRequestId = requestData.Id,
                            DeploymentRequestName = requestData.Name,
                            ResourceGroupName = resourceGroup?.Name,
                            UserId = cInfo?.UserId,
                            CustomParameters = new List<ParamVal>
                            {
                                new ParamVal
                                {
                                    // The command's description is passed to the workflow under
                                    // the request-form description placeholder.
                                    Name = RequestFormAttachmentPlaceHolders.Description,
                                    Type = Parameter.StringType,
                                    Value = serviceResourceCommand.Description
                                }
                            }
                        };
                        var isDocUploadAllowed = !db.IsAllowDocumentUploadInServiceRequest();
                        var createRequestWorkflowResult = CreateRequestWorkflow(db, createWorkflowInput, isDocUploadAllowed);

                        createServiceRequestResult.RequestFormId = createRequestWorkflowResult.RequestFormId;
                        createServiceRequestResult.WorkflowInstanceId = createRequestWorkflowResult.InstanceId;
                    }
                    return createServiceRequestResult;
                }
            }
            catch (Exception ex)
            {
                // Every failure above is rethrown as SelbeLixOpError carrying only the original
                // message, so callers see one exception type whatever failed.
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the stored command parameters of a request in subscriptionId. A request id from
        /// another subscription is reported as not existing. When TenantParameters is null nothing
        /// changes and only the current state is returned.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetDeploymentRequests", typeof(TenantController))]
        public CreateServiceRequestResult UpdateServiceRequest(string subscriptionId, ServiceRequestTenantParamsInput input)
        {
            using (var db = GetDataContext())
            {
                var deploymentRequest = db.DeploymentRequests.FirstOrDefault(x => x.Id == input.ServiceRequestId && x.SubscriptionId == subscriptionId);

                if (deploymentRequest == null)
                    throw new SelbeLixOpError("Service does not exist");

                //update if tenant parameters are passed.
                if (input.TenantParameters != null)
                {
                    // The stored template JSON is deserialized, edited and serialized back, so
                    // fields other than CommandParams keep their values.
                    var baseTemplate = JsonConvert.DeserializeObject<BaseConnectionOperationTemplate>(deploymentRequest.DeploymentTemplateJson);
                    var resourceCommand = db.ResourceCommands.FirstOrDefault(x => x.CommandId == input.CommandId);
                    if (resourceCommand == null)
                        throw new SelbeLixOpError("Service does not exist");

                    var paramValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(new VMCustomCommandInput { CommandId = input.CommandId, ParamValues = new ParameterValues { Values = input.TenantParameters } }, resourceCommand.ParamDefJson, resourceCommand.IsEncrypted);

                    // Connection parameters come from the connection recorded in the stored
                    // template and are merged with the same gap-filling rule used at creation.
                    var platfromConnectionData = db.GetPlatformConnectionData(baseTemplate.PlatformConnectionId);
                    var connectionInDetails = new CustomConnectionIn(platfromConnectionData);

                    var lstParams = connectionInDetails.Parameters;
                    foreach (var param in lstParams)
                    {
                        if (!paramValues.Values.Exists(item => string.Equals(item.Name, param.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            paramValues.Values.Add(param);
                        }
                    }

                    // Protection again runs after the merge, so stored values are protected the
                    // same way CreateServiceRequest protects them.
                    foreach (var param in paramValues.Values)
                    {
                        if (param.Type == Parameter.SecureStringType && !string.IsNullOrEmpty(param.Value))
                        {
                            param.Value = DataProtector.Protect(param.Value, VConnectConstants.ProtectPurpose.ResourceCommandsProtectKey);
                        }
                    }
                    baseTemplate.CommandParams = paramValues;

                    deploymentRequest.DeploymentTemplateJson = JsonConvert.SerializeObject(baseTemplate).ToString();

                    // If the request already has a deployment, the deployment's copy of the
                    // command parameter values is replaced too, so both hold the same values.
                    var deployment = db.Deployments.FirstOrDefault(x => x.DeploymentId == deploymentRequest.DeploymentId);
                    if (deployment != null)
                    {
                        var inputParameters = deployment.InputParameters;
                        // Iterating a ToList snapshot lets the loop assign through the indexer
                        // without changing the collection being enumerated. Only the first key
                        // equal to COMMAND_PARAM_VALS, ignoring case, is replaced, and nothing is
                        // added when that key is absent.
                        foreach (var item in inputParameters.ToList())
                        {
                            if (string.Equals(item.Key, PersistenceConstants.COMMAND_PARAM_VALS, StringComparison.OrdinalIgnoreCase))
                            {
                                inputParameters[item.Key] = JsonConvert.SerializeObject(paramValues).ToString();
                                break;
                            }
                        }
                        deployment.InputParameters = inputParameters;
                    }

                    // The request and deployment changes are saved together.
                    db.SaveChanges();
                }
                return BuildServiceRequestResult(db, deploymentRequest.Id);
            }
        }

        /// <summary>
        /// Returns the request id together with its workflow's request form id, or 0 when no
        /// workflow row exists.
        /// </summary>
        private CreateServiceRequestResult BuildServiceRequestResult(VConnectDataContext db, long deploymentRequestId)
        {
            var workflow = db.DeploymentRequestWorkflows.FirstOrDefault(x => x.DeploymentRequestId == deploymentRequestId);

            var requestFormId = workflow?.RequestFormId ?? 0;
            var createServiceRequestResult = new CreateServiceRequestResult
            {
                DeploymentRequestId = deploymentRequestId,
                RequestFormId = requestFormId
            };

            // check if request management is enabled and workflow exists then proceed to fetch attachment information.
            if (!VConnectLicenseManager.IsFeatureEnabled(FeatureEditions.WorkflowsSupportEnabled)
                || !db.IsRequestManagementWorkflowsEnabled() || workflow == null)
            {
                return createServiceRequestResult;
            }
            // Attachment details come from the request-management service. Without an RMS context
            // the result is returned with no attachment.
            var rmsContext = GetRmsContext();
            if (rmsContext == null)
            {
                return createServiceRequestResult;
            }
            // Only the first attachment of the request form is reported. When there is none,
            // Attachment stays null.
            var modelAttachment = rmsContext.ManagementDataService.GetRequestFormAttachments(requestFormId).FirstOrDefault();
            var attachmentData = (modelAttachment == null) ? null : new RequestFormAttachment(modelAttachment);
            createServiceRequestResult.Attachment = attachmentData;
            return createServiceRequestResult;
        }

        /// <summary>
        /// Callers who are not admins of subscriptionId get an empty ServiceRequestTenantParamsOut
        /// instead of an error.
        /// </summary>
        [HttpGet]
        public ServiceRequestTenantParamsOut GetServiceRequestParameters(string subscriptionId, long serviceRequestId)
        {
            var cInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            var permissionManager = new SelbeLix.WAP.VConnect.Common.Permissions.PermissionManager(RepositoryFactory);

            if (!permissionManager.IsSubscriptionAdmin(subscriptionId, cInfo.UserId))
            {
                return new ServiceRequestTenantParamsOut();
            }
            return GetServiceRequestParametersForApproval(serviceRequestId);
        }
    }
}
