/*
 * Links deployment requests to request-management workflows and reads data back from them.
 * CreateRequestWorkflow resolves an approval definition ID, builds the request form fields, starts
 * the workflow through the RMS context and saves a DeploymentRequestWorkflow row that maps the
 * deployment request ID to the workflow instance ID and form ID. The read methods find that row by
 * deployment request ID to fetch prompts, submitted form details or expiration data, so they find
 * nothing until CreateRequestWorkflow has saved it. Several methods first check the request
 * management license feature, the database setting or whether GetRmsContext returned a context,
 * and fall back to an empty, null or default result otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.Operations.Persistence.Sql.DataModel;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.RequestManagement.Data.Approval;
using Trisul.Workflows.RequestManagementService;
using VirtualMachineDefIn = SelbeLix.WAP.VConnect.DataContracts.VirtualMachineDefIn;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Includes common operations to be performed by Admin or Tenant, but not for IaaSProvider or ServiceProvider roles.
    /// </summary>
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        /// <summary>
        /// Never throws to the caller: any failure is caught below and turned into an empty result.
        /// When the feature is off or no RMS context exists, the call still reports success but
        /// saves no workflow row.
        /// </summary>
        public CreateRequestWorkflowResult CreateRequestWorkflow(VConnectDataContext context, CreateRequestWorkflowInput input, bool isRunWorkFlow)
        {
            try
            {
                var result = new CreateRequestWorkflowResult();
                var userId = input.UserId;

                // With no user ID on the input, the subscription's admin becomes the requesting
                // user for the workflow.
                if (string.IsNullOrEmpty(userId))
                {
                    var subscriptionData = context.GetSubscriptionData(input.SubscriptionId);
                    userId = subscriptionData.AdminId;
                }

                // With request management unlicensed, no definition is resolved and nothing is
                // saved, so later lookups by deployment request ID find no workflow row.
                if (!VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature))
                {
                    UpdateCallLogMessageStatus(Constants.CreateRequestSuccessMessage);
                    return new CreateRequestWorkflowResult();
                }

                var rmsContext = GetRmsContext();

                if (rmsContext != null)
                {
                    var definitionId = input.WorkflowDefinitionId;
                    // A definition ID of 0 means none was supplied; the subscription-level
                    // definition is tried first, then the application setting.
                    if (definitionId == 0)
                    {
                        // Check if done at subscription level.
                        var definition = context.GetSubscriptionRequestDefinition(input.SubscriptionId, Constants.MachineRequestDefinition);
                        if (definition != null)
                        {
                            definitionId = definition.RequestDefinitionId;
                        }
                        else
                        {
                            // check settings table
                            var setting = context.GetAppSetting(VConnectDataContext.RequestManagementSettingsGroupName, Constants.MachineRequestDefinitionId);
                            if (setting != null)
                            {
                                // A setting value that does not parse as a long leaves
                                // definitionId at 0, and the workflow is still requested with that
                                // value; for example "abc" gives 0.
                                if (long.TryParse(setting.Value, out var definitionVal))
                                {
                                    definitionId = definitionVal;
                                }
                            }
                            else
                            {
                                // This exception is caught by the handler below, which marks the
                                // deployment request as RequestError.
                                throw new Exception("Machine approval definition not available in appsettings");
                            }
                        }
                    }
                    
                    // The deployment request ID, subscription ID and resource group are always
                    // sent; the ID is sent as BigInt text, e.g. 42 becomes "42".
                    var formFields = new List<RequestFormFieldData>()
                    {
                        new RequestFormFieldData()
                            {Name = RequestFormFieldsConstants.DeploymentRequestId, DataType = RequestFormFieldDataType.BigInt, Data = input.DeploymentRequestId.ToString()},
                        new RequestFormFieldData()
                        {
                            Name = RequestFormFieldsConstants.SubscriptionId, DataType = RequestFormFieldDataType.String, 
                            Data = input.SubscriptionId
                        },
                        new RequestFormFieldData()
                        {
                            Name = RequestFormFieldsConstants.ResourceGroup, DataType = RequestFormFieldDataType.String, 
                            Data = input.ResourceGroupName
                        },
                    };

                    // Compute instance details and estimated cost are added only when non-empty,
                    // so the form carries no blank entries for them.
                    if (!string.IsNullOrEmpty(input.ComputeInstanceDetais))
                    {
                        formFields.Add(new RequestFormFieldData()
                        {
                            Name = RequestFormFieldsConstants.ComputeInstances, DataType = RequestFormFieldDataType.String, 
                            Data = input.ComputeInstanceDetais
                        });
                    }

                    if (!string.IsNullOrEmpty(input.EstimatedTotalCost))
                    {
                        formFields.Add(new RequestFormFieldData()
                        {
                            Name = RequestFormFieldsConstants.EstimatedTotalCost, DataType = RequestFormFieldDataType.String, 
                            Data = input.EstimatedTotalCost
                        });
                    }

                    if (input.CustomParameters != null)
                    {
                        foreach (var customParam in input.CustomParameters)
                        {
                            var type = customParam.Type;

                            // Role parameters are typed BigInt and AzureStorageLinks parameters
                            // ReferenceLink; every other type, portal links included, is typed
                            // String. For example a parameter of type Role with value "7" is sent
                            // as BigInt "7".
                            var dataType = type == Constants.Role
                                               ? RequestFormFieldDataType.BigInt
                                               : (type == Constants.AzurePortalLinks || type == Constants.AzureRmPortal
                                                      ? RequestFormFieldDataType.String
                                                      : type == Constants.AzureStorageLinks
                                                          ? RequestFormFieldDataType.ReferenceLink
                                                          : RequestFormFieldDataType.String);

                            var newformParam = new RequestFormFieldData()
                            {
                                Name = customParam.Name, DataType = dataType,
                                Data = customParam.Value
                            };
                            formFields.Add(newformParam);
                        }
                    }

                    
                    // No attachments are sent; isRunWorkFlow is passed through to decide whether
                    // the created workflow is run.
                    result = rmsContext.ManagementService.CreateRequestWorkflow(definitionId,
                        input.DeploymentRequestName, formFields, new List<RequestFormAttachmentData>(), userId, isRunWorkFlow);
                    // Missing IDs in the result are stored as Guid.Empty and 0;
                    // GetRequestFormValidDays treats a form ID of 0 as no form.
                    context.DeploymentRequestWorkflows.Add(
                        new DeploymentRequestWorkflow()
                        {
                            DeploymentRequestId = input.DeploymentRequestId,
                            RequestWorkflowInstanceId = result.InstanceId ?? Guid.Empty,
                            RequestFormId = result.RequestFormId ?? 0,
                        });

                    // This saved mapping is what the prompt, form and expiration lookups depend
                    // on.
                    context.SaveChanges();
                }

                UpdateCallLogMessageStatus(Constants.CreateRequestSuccessMessage);
                return result;
            }
            catch (Exception e)
            {
                // The deployment request's status is set to RequestError only if it exists;
                // Message carries just the exception message while MessageDetails and the logs
                // carry the full exception text.
                var deploymentRequestData = context.DeploymentRequests.Find(input.DeploymentRequestId);
                if(deploymentRequestData!=null)
                {
                    deploymentRequestData.Message = string.Format(Constants.CreateRequestErrorMessage, e.Message);
                    deploymentRequestData.MessageDetails = string.Format(Constants.CreateRequestErrorMessageDetails, e);
                    deploymentRequestData.Status = DeploymentRequestStatus.RequestError;
                    context.SaveChanges();
                }
                EventLogLogger.LogError(string.Format(Constants.CreateRequestErrorMessage, e));
                UpdateCallLogMessageStatus(string.Format(Constants.CreateRequestErrorMessage, e));
                return new CreateRequestWorkflowResult();
            }
        }

        /// <summary>
        /// Builds one numbered summary per VM definition and joins them with ", "; an empty list
        /// gives "". For example a definition named "web" with 2 VMs, 40 GB disk and size "Small",
        /// where enabled instance Small has 1 CPU core and 1024 MB, gives "1. web [40 GB HDD, Small
        /// (CPU: 1, Memory: 1024 MB), Count: 2]".
        /// </summary>
        public string GetComputeInstanceDetails(VConnectDataContext context, List<VirtualMachineDefIn> vmDefs)
        {
            var result = new List<string>();

            // Only enabled compute instances are matched; a size with no enabled match is shown by
            // its raw name without CPU and memory.
            var computeInstances = context.GetComputeInstances(i => i.IsEnabled);
            for (var i = 0; i < vmDefs.Count; i++)
            {
                var vmDef = vmDefs[i];

                var vmName = vmDef.VmName;
                var vmsCount = vmDef.VmsCount;
                var instanceSize = vmDef.ComputeInstanceSize;
                var hardDiskSize = vmDef.TotalHardDiskSizeGB;

                var computeInstance = computeInstances.FirstOrDefault(c => c.Name == vmDef.ComputeInstanceSize);
                if (computeInstance != null)
                {
                    instanceSize = string.Format("{0} (CPU: {1}, Memory: {2} MB)", computeInstance.Name, computeInstance.CPUCores,
                                                 computeInstance.MemoryMB);
                }

                var vmInfo = string.Format("{0}. {1} [{2} GB HDD, {3}, Count: {4}]", (i + 1), vmName ?? "",
                                            hardDiskSize,
                                            instanceSize, vmsCount);
                result.Add(vmInfo);
            }

            return string.Join(", ", result);
        }

        /// <summary>
        /// Returns the user's RMS properties whose keys are configured for annotations. The result
        /// is null when the feature is off, the user ID is empty, there is no RMS context, the user
        /// is not found, workflows are disabled, no keys are configured or any step throws.
        /// </summary>
        private Dictionary<string, string> GetUserAnnotationProperties(string userId, IVConnectRepository repo)
        {
            if (!VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature))
            {
                return null;
            }

            Dictionary<string, string> response = null;
            var rmsContext = GetRmsContext();

            if (string.IsNullOrEmpty(userId) || rmsContext == null)
            {
                return null;
            }

            try
            {
                var user = rmsContext.ManagementDataService.GetUser(userId);
                if (user == null)
                    return null;

                var userProperties = user.GetPropertiesAsDict();
                var userPropKeysList = repo.GetUserPropertiesForAnnotations();
                var userAnnotations = new Dictionary<string, string>();

                // If workflows are disabled or no keys are configured, response stays null rather
                // than an empty dictionary.
                if (repo.IsRequestManagementWorkflowsEnabled() && userPropKeysList.Count() > 0)
                {
                    var propVal = string.Empty;
                    foreach (var prop in userPropKeysList)
                    {
                        propVal = string.Empty;
                        if (userProperties.ContainsKey(prop))
                        {
                            userProperties.TryGetValue(prop, out propVal);
                            // Configured keys the user lacks are skipped; a key listed twice makes
                            // Add throw, and the catch then returns null for the whole call.
                            userAnnotations.Add(prop, propVal);
                        }
                    }
                    response = userAnnotations;
                }
            }
            catch (Exception e)
            {
                EventLogLogger.LogError(string.Format(Constants.FailedToGetUserPropertiesForAnnotations, userId,
                    e.Message ));
                response = null;
            }

            return response;
        }

        /// <summary>
        /// Returns how long the request form stays valid as text, read from the form's fields, or
        /// an empty string when the feature is off, no form is linked, no RMS context exists, no
        /// field matches or the lookup fails.
        /// </summary>
        private string GetRequestFormValidDays(Int64 deploymentRequestId, VConnectDataContext context)
        {
            if (!VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature))
                return string.Empty;

            // Get request form ID from deployment request ID
            var requestFormId = context.DeploymentRequestWorkflows.FirstOrDefault(d => d.DeploymentRequestId == deploymentRequestId)?.RequestFormId;

            if (requestFormId == null || requestFormId == 0)
                return string.Empty;

            var rmsContext = GetRmsContext();

            if (rmsContext != null)
            {
                try
                {
                    var formFields = rmsContext.ManagementDataService.GetRequestFormFields(requestFormId ?? default(long));

                    // Fields are checked in order and the first matching ExpirationPeriod or
                    // CurrentExpirationTime field decides; an ExpirationPeriod that is not an
                    // integer ends the loop and yields an empty string.
                    foreach (var field in formFields)
                    {
                        if (field.Name == Constants.ExpirationPeriod)
                        {
                            if (int.TryParse(field.Data, out var expirationPeriod))
                            {
                                // Convert expiration period from months to days.
                                var now = DateTime.UtcNow;
                                // The month count is turned into days by calendar arithmetic from
                                // the current UTC time, so the result depends on when it runs; 12
                                // months gives "365" or "366" depending on whether the span holds
                                // a leap day.
                                return ((now.AddMonths(expirationPeriod)) - now).TotalDays.ToString(CultureInfo.InvariantCulture);
                            }
                            break;
                        }

                        if (field.Name == SelbeLix.WAP.Common.Constants.CurrentExpirationTime)
                        {
                            // The current expiration time is returned exactly as stored, with no
                            // conversion.
                            return field.Data;
                        }
                    }
                }
                catch (Exception)
                {
                    // The failure is logged with the form ID and swallowed, so the caller gets an
                    // empty string.
                    EventLogLogger.LogError(string.Format(Constants.FailedToGetExpirationData, requestFormId));
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Deserializes the template JSON and clears the value of every setting whose type is
        /// Password, so the returned template carries no password values. Resources and each
        /// resource's settings are iterated without null checks, so the JSON must provide them.
        /// </summary>
        public DeploymentRequestTemplate GetDeploymentRequestTemplate(string deploymentTemplateJson)
        {
            
            var deploymentTemplate = JsonConvert.DeserializeObject<DeploymentRequestTemplate>(deploymentTemplateJson);

            foreach (var resource in deploymentTemplate.Resources)
            {
                foreach (var settings in resource.Properties.Settings)
                {
                    if (settings.Type != null && settings.Type == Constants.Password)
                    {
                        settings.Value = null;
                    }
                }
            }

            return deploymentTemplate;
        }

        /// <summary>
        /// Reads the workflow's prompts for a deployment request and flags those addressed to the
        /// given user. Unlike the other lookups here it throws SelbeLixOpError when no workflow row
        /// exists and does not check the license feature.
        /// </summary>
        protected List<PromptInfoOut> GetDeploymentRequestApprovalData(Int64 deploymentRequestId, string userId)
        {
            using (var context = GetDataContext())
            {
                var deploymentRequestWorkflow = context.DeploymentRequestWorkflows.FirstOrDefault(d => d.DeploymentRequestId == deploymentRequestId);
                if (deploymentRequestWorkflow == null)
                {
                    throw new SelbeLixOpError($"Deployment Request [ID: {deploymentRequestId}] workflow not found in DB");
                }

                var promptInfos = GetRmsContext().ManagementDataService.GetInstancePrompts(deploymentRequestWorkflow.RequestWorkflowInstanceId).Select(GetPromptInfoOut).ToList();
                // perform any transform 
                foreach (var promptInfo in promptInfos)
                {
                    // IsPromptUser is only ever set to true here; prompts for other users keep
                    // whatever GetPromptInfoOut produced.
                    if (promptInfo.RequestedUserId == userId)
                    {
                        promptInfo.IsPromptUser = true;
                    }
                }
                return AttachDeploymentRequestIds(promptInfos);
            }
        }

        /// <summary>
        /// Returns the submitted form for a deployment request, or null when the database setting
        /// is invalid, no workflow row or form ID exists, or there is no RMS context. Non-admin
        /// callers must pass the subscription that owns the deployment request, otherwise an
        /// InvalidOperationException is thrown.
        /// </summary>
        protected SubmittedRequestFormDetails GetRequestFormForDeploymentRequestId(VConnectDataContext context, long deploymentRequestId, string subscriptionId = null, string userId = null)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var deploymentRequestWorkflow = context.DeploymentRequestWorkflows.FirstOrDefault(d => d.DeploymentRequestId == deploymentRequestId);
            if (deploymentRequestWorkflow == null || deploymentRequestWorkflow.RequestFormId == null)
                return null;

            if (!IsAdmin)
            {
                
                // Single throws if the deployment request does not exist, so a non-admin asking
                // for an unknown ID gets an exception instead of null.
                var deploymentRequestData = context.DeploymentRequests.Single(d => d.Id == deploymentRequestId);
                if (deploymentRequestData.SubscriptionId != subscriptionId)
                {
                    throw new InvalidOperationException($"Invalid deployment request {deploymentRequestData.Name} [Id: {deploymentRequestData.Id}] for subscription : {subscriptionId}");
                }
            }

            var rmsContext = GetRmsContext();

            if (rmsContext == null)
                return null;

            return rmsContext.ManagementDataService.GetSubmittedRequestFormDetails((long)deploymentRequestWorkflow.RequestFormId);
        }

        /// <summary>
        /// Returns the workflow prompts for a deployment request, an empty list when no workflow
        /// row or RMS context exists, and null when the database setting is invalid. Prompts come
        /// from ManagementService here, not ManagementDataService as in
        /// GetDeploymentRequestApprovalData.
        /// </summary>
        public List<PromptInfoOut> GetDeploymentRequestPromptInfos(Int64 deploymentRequestId, string subscriptionId = null, string userId = null)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            using (var context = GetDataContext())
            {

                var deploymentRequestWorkflow = context.DeploymentRequestWorkflows.FirstOrDefault(d => d.DeploymentRequestId == deploymentRequestId);
                // The subscription check runs before the missing-workflow check, so a non-admin
                // caller gets an exception for an unknown or foreign deployment request even when
                // no workflow was ever created.
                if (!IsAdmin)
                {
                   
                    var deploymentRequestData = context.DeploymentRequests.Single(d => d.Id == deploymentRequestId);
                    if (!IsAdmin && deploymentRequestData.SubscriptionId != subscriptionId)
                    {
                        throw new InvalidOperationException($"Invalid deployment request {deploymentRequestData.Name} [Id: {deploymentRequestData.Id}] for subscription : {subscriptionId}");
                    }
                }
                if (deploymentRequestWorkflow == null)
                {
                    return new List<PromptInfoOut> { };
                }

                var rmsContext = GetRmsContext();
                if (rmsContext == null)
                {
                    // A missing RMS context is only worth a warning when request management
                    // workflows are enabled; otherwise the empty list is the expected result.
                    if (context.IsRequestManagementWorkflowsEnabled())
                    {
                        EventLogLogger.LogWarning("Unable to get Management context for Request Management");
                    }
                    return new List<PromptInfoOut> { };
                }
                var promptInfos = rmsContext.ManagementService.GetInstancePrompts(deploymentRequestWorkflow.RequestWorkflowInstanceId).Select(GetPromptInfoOut).ToList();
                // perform any transform 
                return AttachDeploymentRequestIds(promptInfos);
            }
        }
    }
}
