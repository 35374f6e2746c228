/*
 * Handles admin and tenant requests for virtual machine state, expiration renewal, migration
 * between subscriptions, and deployment requests. VM operations load the VM's config through a
 * data context and either hand off to a manager or service, or rewrite the VM's custom properties
 * and email the subscription admin. Deployment requests come either from VM definitions, which are
 * first converted to a resource template manifest, or from raw template JSON. Both paths reject a
 * name already used in the subscription, then converge on CreateDeploymentRequestRecord. That
 * method stores the request and starts an approval workflow only when the request management
 * feature and workflows are both enabled. InsertDeploymentRequest and ProtectDeploymentData
 * serialize deployment data and pass it through DataProtector.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using Trisul.Workflows.Contracts.Models.RequestManagementServiceFeatures;
using SelbeLix.WAP.VConnect.Api.License;
using ParamVal = SelbeLix.Operations.Common.ParamVal;
using VMCustomProperties = SelbeLix.WAP.Common.VConnectConstants.CustomProperties;
using Newtonsoft.Json;
using SelbeLix.Api;
using SelbeLix.WAP.VConnect.Api.Service.Email;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        /// <summary>
        /// Loads the VM's config and checks the license for the product feature keyed by the VM's
        /// connection type before any reset. It then hands the reset to the tenant VM manager
        /// chosen for that VM, passing the current user.
        /// </summary>
        public virtual void ResetVirtualMachineState(string subscriptionId, DeleteVMConfigInput input)

        {
            using (var dbContext = this.GetDataContext())

            {
                IVMConfigData vm = dbContext.GetVMConfig(subscriptionId, input.VmConfigDataId);
                VConnectLicenseManager.CheckFeatureLicenseViolations(
                    VConnectConstants.ProductFeatures[vm.ConnectionType]);
                
                // The call runs inside the using block, so the data context stays open until the
                // manager returns.
                GetTenantVMManager(vm).ResetVirtualMachineState(subscriptionId, CurrentUserName, input);
            }
        }

        /// <summary>
        /// Saves once, after UpdateVmExpirationState has already sent the renewal or no-expiry
        /// email. The returned info is built from the updated config data.
        /// </summary>
        public VMConfigDataInfo RenewVMExpirationPeriod(string subscriptionId, RenewVMExpirationInput input)
        {
            using (var dbContext = this.GetDataContext())
            {
                IVMConfigData vmConfigData = dbContext.GetVMConfig(subscriptionId, input.VmConfigDataId);
                vmConfigData = UpdateVmExpirationState(dbContext, vmConfigData, input);
                dbContext.SaveChanges();
                return new VMConfigDataInfo(vmConfigData);
            }
        }

        public CustomCommandResultOut MigrateVmBetweenSubscriptions(string subscriptionId, MigrateVmInput input)
        {
            using (var dbContext = this.GetDataContext())
            {
                // All migration logic lives in VMService; this controller only supplies the
                // context and the current user name, and disposes the context afterwards.
                return VMService.MigrateVmBetweenSubscriptions(dbContext, input, CurrentUserName);
            }
        }
        
        /// <summary>
        /// Collects every property change into one dictionary and applies it in a single
        /// SetCustomProperties call. The caller must still call SaveChanges.
        /// </summary>
        private IVMConfigData UpdateVmExpirationState(IVConnectRepository dbContext, IVMConfigData vmConfigData, RenewVMExpirationInput input)
        {
            var customProperties = new Dictionary<string, string>();
            // An unknown subscription or a null AdminId yields an empty admin id, which is passed
            // on to the email helper.
            var adminId = dbContext.GetSubscriptionData(vmConfigData.SubscriptionId)?.AdminId ?? string.Empty;

            // Tokens are taken from the VM before its properties change; the renewal fields are
            // filled in later.
            VMReplacementTokens tokens = new VMReplacementTokens(vmConfigData);
            if (input.IsNeverExpireVM)
            {
                // An empty expiry date marks the VM as never expiring.
                customProperties.Add(VMCustomProperties.VMExpiryDate, string.Empty);
                VMExpiryAndDecommissionEmailHelper.SendVMNoExpirationMail(dbContext, tokens, adminId);
            }
            else
            {
                // Setting expiration date by adding month to current expiration
                string vMCreatedTime = vmConfigData.GetCustomProperty(VMCustomProperties.VMExpiryDate);
                string newCalculatedExpiryTime = null;
                DateTime latestExpiryTime;
                // The UtcNow default is never stored. When no expiry exists,
                // newCalculatedExpiryTime stays null and the UtcNow value goes unused.
                DateTime? newVmExpiryTime = DateTime.UtcNow;
                if (!string.IsNullOrEmpty(vMCreatedTime))
                {
                    // The stored string is parsed with the current culture, so it must be in a
                    // format that Convert.ToDateTime accepts.
                    latestExpiryTime = Convert.ToDateTime(vMCreatedTime);
                    // The extension counts from the existing expiry, not from today. AddMonths
                    // clamps the day: a day-31 expiry plus one month into a 30-day month lands on
                    // day 30.
                    newVmExpiryTime = latestExpiryTime.AddMonths(input.ExtendExpirationMonths);
                    // The value is written back with the default DateTime.ToString format, which
                    // is the form parsed again on the next renewal.
                    newCalculatedExpiryTime = newVmExpiryTime.ToString();
                    customProperties.Add(VMCustomProperties.VMExpiryDate, newCalculatedExpiryTime);
                }
                else
                {
                    // A VM with no expiry date keeps none after renewal, and the email tokens then
                    // carry a null new expiry date.
                    customProperties.Add(VMCustomProperties.VMExpiryDate, string.Empty);
                }

                tokens.ExtendedExpirationMonth = input.ExtendExpirationMonths.ToString();
                tokens.NewVmExpiryDate = newCalculatedExpiryTime;
                VMExpiryAndDecommissionEmailHelper.SendVMRenewalMail(dbContext, tokens, adminId);
            }

            // Clearing the warning, decommission and expired flags lets the expiry notices run
            // again for the new period.
            customProperties.Add(VMCustomProperties.IsVMExpiryWarning1Sent, bool.FalseString);
            customProperties.Add(VMCustomProperties.IsVMExpiryWarning2Sent, bool.FalseString);
            customProperties.Add(VMCustomProperties.IsDecommissionWarningSent, bool.FalseString);
            customProperties.Add(VMCustomProperties.IsVMExpired, bool.FalseString);
            vmConfigData.SetCustomProperties(customProperties,false);

            return vmConfigData;
        }

        /// <summary>
        /// A null collection is accepted and skips validation. Otherwise every value, hidden ones
        /// included, is checked by InputTextSanitizer under its parameter name, and failures are
        /// reported by that sanitizer.
        /// </summary>
        protected virtual void CheckInputParamsForSafePowerShellUse(ParameterValues paramValues)
        {
            if (paramValues == null) return;
            foreach (SelbeLix.WAP.Common.ParamVal t in paramValues.Values)
            {
                InputTextSanitizer.Validate(t.Value, t.Name); //even for hidden input fields we should perform this input validation
            }
        }

        /// <summary>
        /// Converts Resource Template Manifest (<see cref="CreateDeploymentRequestInput"/>) to a resource Template Manifest
        /// (<see cref="ResourceTemplateManifestV1"/>.
        /// </summary>
        /// <param name="input"><see cref="CreateDeploymentRequestInput"/> instance to convert from.</param>
        public static ResourceTemplateManifestV1 GetResourceTemplateManifestFromInput(
            CreateDeploymentRequestInput input)
        {
            // No code adds to this object, so the manifest always carries an empty parameter set
            // on this path.
            var parameters = new ResourceTemplateParameters();
            var resource = new List<ResourceDef>();
            foreach (VirtualMachineDefIn virtualMachineDef in input.VMDefs)
            {
                // When the definition already has ParamValues, that same list is extended below,
                // so the caller's input object is modified as well.
                var paramVals = virtualMachineDef.ParamValues ?? new List<ParamVal>();
                List<ParamVal> inputParams = GetInputParams(virtualMachineDef);
                // The template id is appended as an Int parameter, so every resource records which
                // VM template it came from.
                inputParams.Add(new ParamVal
                {
                    Name = TemplatesConstants.VMTemplateId,
                    Value = virtualMachineDef.VMTemplateId.ToString(),
                    Type = TemplatesConstants.Int
                });
                paramVals.AddRange(inputParams);
                // ToList takes a snapshot before the loop. Secure values are replaced in place by
                // their protected form, which also alters the input's ParamVal objects. Empty
                // secure values are left untouched.
                foreach (var t in paramVals.Where(p => p.Type.Equals(TemplatesConstants.Secure)).ToList())
                    if (!string.IsNullOrEmpty(t.Value))
                    {
                        t.Value = DataProtector.Protect(t.Value, VConnectConstants.VMDeploymentEncryptionDesc);
                    }
                // Each VM definition becomes one resource of type WVR, named after the VM. Its
                // Settings hold the merged parameter list.
                resource.Add(
                    new ResourceDef
                    {
                        Name = virtualMachineDef.VmName,
                        Type = TemplatesConstants.WVR,
                        Properties = new ResourceDefProperties
                        {
                            { Settings.Key, new Settings(paramVals) }
                        }
                    });
            }
            return new ResourceTemplateManifestV1
            {
                Name = input.Name,
                Resources = resource,
                Parameters = parameters
            };
        }

        /// <summary>
        /// License and feature validity are checked before any database work. The duplicate-name
        /// check is scoped to this subscription, so the same name may exist in another one.
        /// </summary>
        public virtual CreateDeploymentRequestResult CreateVmDeploymentRequest(string subscriptionId,
            CreateDeploymentRequestInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            UpdateCallLogResourceStatus(input.Name);
            using (VConnectDataContext dbContext = GetDataContext())
            {
                ConnectedUserInfo userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                if (dbContext.DeploymentRequests.Any(
                    x => x.Name == input.Name && x.SubscriptionId == subscriptionId))
                    throw new Exception(VConnectConstants.DeploymentRequestExistsWithSameName);

                string resourceGroupName = input.ResourceGroupName;
                ResourceTemplateManifestV1 templateManifestImport = GetResourceTemplateManifestFromInput(input);

                // This path forwards custom parameters, estimated cost and VM definitions, which
                // feed the workflow input.
                return CreateDeploymentRequestRecord(subscriptionId, resourceGroupName, templateManifestImport,
                    dbContext, userInfo, input.Name, input.CustomParameters, input.EstimatedTotalCost, input.VMDefs);
            }
        }

        /// <summary>
        /// A null deploymentName falls back to the name inside the template JSON, and the duplicate
        /// check uses that resolved name.
        /// </summary>
        public virtual CreateDeploymentRequestResult CreateResourceDeploymentRequest(string subscriptionId,
            string resourceGroupName, ResourceTemplateImportData input, string deploymentName = null)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            using (VConnectDataContext dbContext = GetDataContext())
            {
                ConnectedUserInfo userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                ResourceTemplateManifestV1 templateManifestImport =
                    CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(input.TemplateJson);

                deploymentName = deploymentName ?? templateManifestImport.Name;
                if (dbContext.DeploymentRequests.Any(x => x.Name == deploymentName && x.SubscriptionId == subscriptionId))
                    throw new Exception(VConnectConstants.DeploymentRequestExistsWithSameName);

                // Template parameters with no type default to WVR before the manifest is
                // serialized for storage.
                foreach (var parameter in templateManifestImport.Parameters)
                {
                    if (string.IsNullOrEmpty(parameter.Value.Type))
                        parameter.Value.Type = TemplatesConstants.WVR;
                }

                // No custom parameters, cost or VM definitions are passed, so the workflow input
                // gets nulls for them.
                return CreateDeploymentRequestRecord(subscriptionId, resourceGroupName, templateManifestImport,
                    dbContext, userInfo, deploymentName);
            }
        }

        /// <summary>
        /// Serializes the manifest, resolves the resource group within the subscription, and checks
        /// access for non-admins. It then saves the request and starts a workflow only if both the
        /// feature and the workflow setting allow it.
        /// </summary>
        private CreateDeploymentRequestResult CreateDeploymentRequestRecord(
            string subscriptionId,
            string resourceGroupName,
            ResourceTemplateManifestV1 templateImportData,
            VConnectDataContext vConnectDataContext,
            ConnectedUserInfo connectedUserInfo,
            string deploymentRequestName,
            List<SelbeLix.WAP.Common.ParamVal> customParams = null,
            string estimatedTotalCost = null,
            List<VirtualMachineDefIn> vmDefs = null)
        {
            var usingCreateDeploymentRequestResult = new CreateDeploymentRequestResult();
           
            //To handle capturing of referenced parameter in template with all parameters
            templateImportData.BuildReferencedParameters(); 
            
            // Serialization happens after BuildReferencedParameters, so the stored JSON includes
            // the captured references.
            var json = CustomJsonSerializer.SerializeJson(templateImportData);
            // The group must match on both name and subscription. A missing group raises
            // SelbeLixOpError before anything is stored.
            ResourceGroupData resourceGroup = vConnectDataContext.ResourceGroups.FirstOrDefault(
                rg => rg.Name == resourceGroupName && rg.SubscriptionId == subscriptionId);
            if (resourceGroup == null)
            {
                string errMsg = string.Format(VConnectConstants.ResourceGroupDoesNotExist, resourceGroupName, subscriptionId);
                throw new SelbeLixOpError(errMsg);
            }

            // Admins skip the access check; other users must have access to this resource group in
            // the subscription.
            if (!IsAdmin)
            {
                CheckIfUserHasAccess(vConnectDataContext, connectedUserInfo, subscriptionId, resourceGroup.Id);
            }
            
            DeploymentRequestData deploymentRequestData = new DeploymentRequestData
            {
                Name = deploymentRequestName ?? templateImportData.Name,
                DeploymentTemplateJson = json,
                SubscriptionId = subscriptionId,
                CreatedBy = connectedUserInfo?.UserId,
                CreatedDateTime = DateTime.UtcNow,
                UpdatedDateTime = DateTime.UtcNow,
                ResourceGroupId = resourceGroup.Id,
                IsEncrypted = true
            };

            // SaveChanges runs before the workflow step so that Id is assigned and can be returned
            // even if no workflow is started.
            deploymentRequestData = vConnectDataContext.DeploymentRequests.Add(deploymentRequestData);
            vConnectDataContext.SaveChanges();

            usingCreateDeploymentRequestResult.DeploymentRequestId = deploymentRequestData.Id;

            // With the feature off or workflows disabled, the record stays saved and the result
            // carries only DeploymentRequestId.
            if (!VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature)
                || !vConnectDataContext.IsRequestManagementWorkflowsEnabled())
            {
                UpdateCallLogMessageStatus(VConnectConstants.WorkflowNotEnabled);
                return usingCreateDeploymentRequestResult;
            }

            var vmDetails = GetComputeInstanceDetails(vConnectDataContext, vmDefs);
            // The workflow input links back to the saved request by id and name and includes the
            // compute details computed from vmDefs.
            CreateRequestWorkflowInput createRequestWorkflowInput = new CreateRequestWorkflowInput
            {
                SubscriptionId = subscriptionId,
                WorkflowDefinitionId = 0,
                DeploymentRequestId = deploymentRequestData.Id,
                DeploymentRequestName = deploymentRequestData.Name,
                ResourceGroupName = resourceGroup?.Name,
                UserId = connectedUserInfo?.UserId,
                ComputeInstanceDetais = vmDetails,
                EstimatedTotalCost = estimatedTotalCost,
                CustomParameters = customParams
            };
            // The last argument is the negation of the document-upload setting for deployment
            // requests.
            CreateRequestWorkflowResult createRequestWorkflowResult = CreateRequestWorkflow(vConnectDataContext, createRequestWorkflowInput, !vConnectDataContext.IsAllowDocumentUploadInDeploymentRequest());

            usingCreateDeploymentRequestResult.RequestFormId = createRequestWorkflowResult.RequestFormId;
            usingCreateDeploymentRequestResult.WorkflowInstanceId = createRequestWorkflowResult.InstanceId;
            return usingCreateDeploymentRequestResult;
        }
        
        /// <summary>
        /// Null deploymentData raises SelbeLixOpError. For system-created requests, no resource
        /// group is looked up: ResourceGroupId and SubscriptionId stay null and CreatedBy is the
        /// default system admin.
        /// </summary>
        internal static long InsertDeploymentRequest(VConnectDataContext vConnectDataContext, IDeploymentData deploymentData, RequestType type, bool isAutoDeployOnApproval, bool isSystemCreatedRequest, string resourceGroupName, string userId)
        {
            if (deploymentData == null)
            {
                throw new SelbeLixOpError(VConnectConstants.TemplateJsonMissingErrMsg);
            }
            ResourceGroupData resourceGroup = null;
            if (!isSystemCreatedRequest)
            {
                // The lookup matches on name only, across all subscriptions, and takes the first
                // hit. The request's SubscriptionId is copied from that group.
                resourceGroup = vConnectDataContext.ResourceGroups.FirstOrDefault(rg => rg.Name == resourceGroupName);
                if (resourceGroup == null)
                {
                    throw new SelbeLixOpError(string.Format(VConnectConstants.ResourceGroupNotExistErrMsg, resourceGroupName));
                }
            }

            // The deployment data is serialized and protected with the VM deployment description
            // before storage, matching IsEncrypted.
            DeploymentRequestData deploymentRequestData = new DeploymentRequestData
            {
                Name = deploymentData.DeploymentName,
                Type = type,
                IsAutoDeployOnApproval = isAutoDeployOnApproval,
                ResourceGroupId = resourceGroup?.Id,
                SubscriptionId = resourceGroup?.SubscriptionId,
                CreatedBy = isSystemCreatedRequest ? VConnectConstants.DefaultSystemAdmin : userId,
                CreatedDateTime = DateTime.UtcNow,
                UpdatedDateTime = DateTime.UtcNow,
                DeploymentTemplateJson = DataProtector.Protect(CustomJsonSerializer.SerializeJson(deploymentData), VConnectConstants.VMDeploymentEncryptionDesc),
                IsEncrypted = true
            };
            deploymentRequestData = vConnectDataContext.DeploymentRequests.Add(deploymentRequestData);
            vConnectDataContext.SaveChanges();
            // Returns the database-assigned Id, which is available only after SaveChanges.
            return deploymentRequestData.Id;
        }

        /// <summary>
        /// Applies the same null check, serialization and protection as InsertDeploymentRequest,
        /// but returns the protected string without storing anything.
        /// </summary>
        internal static string ProtectDeploymentData(IDeploymentData deploymentData)
        {
            if (deploymentData == null)
            {
                throw new SelbeLixOpError(VConnectConstants.TemplateJsonMissingErrMsg);
            }

            return DataProtector.Protect(CustomJsonSerializer.SerializeJson(deploymentData), VConnectConstants.VMDeploymentEncryptionDesc);
        }
    }
}
