/*
 * Starts a batch of VM deployments from one named template, then reports on them when polled.
 * Execute resolves the template, an enabled subscription connection, a tenant VM controller and a
 * compute instance size. It checks the subscription quota for the whole batch, then builds one
 * config per VM under the next free indexed name, with its own checked template parameter values.
 * All configs go to the controller in a single call. The returned deployment ids and config ids
 * are serialized as the async state, which GetAsyncResult reads back to check each VM config's
 * state in the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider.Pdu;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    /// <summary>
    /// Subscription, user, template name, resource group and size inputs come from
    /// CommonOperationBase; the properties below add the batch-specific inputs that Execute reads.
    /// </summary>
    public class BulkVMsDeployOperation : CommonOperationBase
    {
        public BulkVMsDeployOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository,inputParameters)
        { }

        #region op specific parameters

        /// <summary>
        /// vmName
        /// </summary>
        private string vmName;
        /// <summary>
        /// Prefix of every generated name: each VM becomes VmName + separator + a running number.
        /// </summary>
        public string VmName { get { return vmName; } set { vmName = value; } }

        /// <summary>
        /// vms count
        /// </summary>
        private int vmsCount;
        /// <summary>
        /// Number of VMs to create, and the multiplier for the quota request; at 0 or below the
        /// naming loop never runs and an empty config list is sent.
        /// </summary>
        public int VmsCount { get { return vmsCount; } set { vmsCount = value; } }

        /// <summary>
        /// vmName separator
        /// </summary>
        private string vmNameIndexSeperator;
        /// <summary>
        /// When null, Execute falls back to "-", so "web" gives "web-1", "web-2" and so on.
        /// </summary>
        public string VmNameIndexSeperator { get { return vmNameIndexSeperator; } set { vmNameIndexSeperator = value; } }

        /// <summary>
        /// indicate whether the password is encrypted or not by the caller
        /// </summary>
        private bool isSecureParamsEncrypted;
        /// <summary>
        /// Only when true are non-empty Defined_Password values passed through
        /// DataProtector.Unprotect before use; otherwise they are sent as given.
        /// </summary>
        public bool IsSecureParamsEncrypted { get { return isSecureParamsEncrypted; } set { isSecureParamsEncrypted = value; } }

        /// <summary>
        /// user defined parameters for vm creation
        /// </summary>
        private Dictionary<string, string> userDetailsParamValues;
        /// <summary>
        /// The same dictionary instance is assigned to every VM config in the batch, not a copy per
        /// VM.
        /// </summary>
        public Dictionary<string, string> UserDetailsParamValues { get { return userDetailsParamValues; } set { userDetailsParamValues = value; } }

        /// <summary>
        /// Duration of Virtual Machine
        /// </summary>
        private string vMDuration;
        /// <summary>
        /// VMDuration and VMExpiryDate are copied unchanged into each VM config; no check is made
        /// on them here.
        /// </summary>
        public string VMDuration { get { return vMDuration; } set { vMDuration = value; } }

        /// <summary>
        /// Epiry date of Virtual Machine
        /// </summary>
        private DateTime? vMExpiryDate;
        public DateTime? VMExpiryDate { get { return vMExpiryDate; } set { vMExpiryDate = value; } }
        #endregion

        /// <summary>
        /// Each failed lookup or check returns a completed-with-error result before any deployment
        /// starts; only after every check passes is a single batch sent, and the result is a
        /// wait-for-async carrying the state that GetAsyncResult expects.
        /// </summary>
        public override OperationResult Execute()
        {
            // The using block disposes the repository on every return path, including the early
            // error returns.
            using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
            {   
                //get vm template def data
                IVSphereVMTemplateDefData vmTemplateData = ResourceTemplateDeploymentHelper.GetTemplate(repository, VmTemplateName);

                //extended info
                VMTemplateDef vmTemplate = VMTemplateDefsService.CreateVMTemplateDef(false, vmTemplateData,
                    vmTemplateData.ParamSpecs.FirstOrDefault(), null);

                // CreateVMTemplateDef is given the template's first parameter spec; a null result
                // means no usable template, so the batch stops here.
                if (vmTemplate == null)
                {
                    const string messageFormat = "Tenant with Id '{0}' has no VM template with Name {1} that can be used to create a role";
                    return OperationResult.GetCompletedWithError(string.Format(messageFormat, SubscriptionId, VmTemplateName));
                }

                // Only connections of the template's connection type are considered, and the first
                // enabled one wins; disabled connections are skipped.
                ISubscriptionConnectionsData subscriptionConnection = repository.GetSubscriptionConnectionInfos(SubscriptionId, vmTemplate.ConnectionType.Value).FirstOrDefault(x => x.ConnectionEnabled);

                if (subscriptionConnection == null)
                {
                    const string messageFormat = "Tenant '{0}': No active subscription connection for VMTemplate '{1}' (ID {2}) is present now";
                    return OperationResult.GetCompletedWithError(string.Format(messageFormat, SubscriptionId, vmTemplate.Description, vmTemplate.VMTemplateId));
                }

                // The controller is bound to the chosen connection id, so every name check and the
                // batch creation below run against that one connection.
                ITenantVirtualMachineManager tenantVmController = ConnectionManager.GetTenantVMController((IVConnectRepositoryFactory)RepositoryFactory, subscriptionConnection.ConnectionId);

                ComputeInstanceOut computeInstance = GetComputeInstance(vmTemplate, vmTemplateData, tenantVmController, subscriptionConnection, repository);

                if (computeInstance == null)
                {
                    // A size that starts with "$custom$" is not an error when it has no match; any
                    // other size without a match ends the operation.
                    if (!ComputeInstanceSize.StartsWith("$custom$"))
                    {
                        const string messageFormat = "Tenant with Id '{0}' has no ComputeInstance size {5} that is mapped to VMTemplate {1} (ID {2}) of connection {3} (ID {4})";
                        return OperationResult.GetCompletedWithError(string.Format(messageFormat, SubscriptionId, vmTemplate.DisplayName, vmTemplate.VMTemplateId, vmTemplate.ConnectionId, vmTemplate.ConnectionType, ComputeInstanceSize));
                    }

                    // The repository adds the custom size if it does not exist yet, so repeated
                    // batches with the same custom size reuse one entry.
                    computeInstance = new ComputeInstanceOut(repository.AddCustomComputeInstanceIfNotExists(ComputeInstanceSize));
                }

                // Quota is checked for the whole batch at once: a 2-core, 4096 MB size with a 40
                // GB template and VmsCount 3 asks for 6 cores, 12288 MB, 3 VMs and 120 GB.
                var requestedCpu = computeInstance.CPUCores * VmsCount;
                var requestedMemory = computeInstance.MemoryMB * VmsCount;
                var requestedStorage = vmTemplate.TotalHardDiskSizeGB * VmsCount;

                // The quota check runs before any name is checked or any config is built, so an
                // over-quota request creates nothing.
                if (!repository.GetSubscriptionQuotaUsageInfo(SubscriptionId).IsWithinLimits(requestedCpu, requestedMemory, VmsCount, requestedStorage, out string errorMessage))
                {
                    return OperationResult.GetCompletedWithError(String.Format("{0}", errorMessage));
                }

                // i counts every name tried, including names already in use; vmCounter counts only
                // the names accepted for this batch.
                int i = 1;
                var vmCounter = 1;
                var vmTemplateIndexSeparator = VmNameIndexSeperator ?? "-";
                var vmConfigs = new List<CreateVMConfigInput>();

                while (vmCounter <= VmsCount)
                {
                    // With VmName "web", the default separator and "web-1" already in use, the
                    // first pass skips "web-1", and "web-2" and "web-3" become a batch of two.
                    var targetVmName = $"{VmName}{vmTemplateIndexSeparator}{i++}";

                    var validateVMNameInput = new ValidateVMNameInput
                    {
                        SubscriptionId = SubscriptionId,
                        VMName = targetVmName,
                        ConnectionId = subscriptionConnection.ConnectionId
                    };

                    if (tenantVmController.IsVMNameInUse(validateVMNameInput))
                    {
                        // Because i has already been incremented, the batch gives up once the name
                        // with index 10000 is found in use, with no configs sent.
                        if (i > 10000)
                        {
                            return OperationResult.GetCompletedWithError($"VM name already in use after umpteen attempts");
                        }

                        // Skips to the next index without counting this VM, so the batch still
                        // reaches VmsCount accepted names.
                        continue;
                    }

                    // Values are rebuilt for each VM, so decrypting them below changes only this
                    // VM's copy and a password is never unprotected twice.
                    var templateParamValues = GetTemplateParamValues(vmTemplate);

                    //decrypt the secure params
                    if (templateParamValues != null && templateParamValues.Values != null)
                    {
                        foreach (var paramVal in templateParamValues.Values)
                        {
                            // Passwords are decrypted only when the caller said they are encrypted
                            // and a value is present; empty passwords stay empty.
                            if (paramVal.Type == VMTemplateDef.ParamType.Defined_Password && !String.IsNullOrEmpty(paramVal.Value) && IsSecureParamsEncrypted)
                            {
                                paramVal.Value = DataProtector.Unprotect(paramVal.Value, VConnectConstants.VMDeploymentEncryptionDesc);
                            }
                        }

                        // The decrypted values are checked again, as the values sent plainly were.
                        CheckInputParamsForSafePowerShellUse(templateParamValues);
                    }

                    vmConfigs.Add(new CreateVMConfigInput
                    {
                        VMName = targetVmName,
                        ConnectionType = subscriptionConnection.ConnectionType,
                        ConnectionId = subscriptionConnection.ConnectionId,
                        VMTemplateId = vmTemplate.VMTemplateId,
                        ComputeInstanceId = computeInstance.Id,
                        TemplateParamValues = templateParamValues,
                        ResourceGroupName = ResourceGroupName,
                        UserDetailsParamValues = UserDetailsParamValues,
                        VMDuration = VMDuration,
                        VMExpiryDate = VMExpiryDate
                    });

                    vmCounter++;
                }

                // All configs go to the controller in one call; the deployments it returns drive
                // the async state.
                var deployments = tenantVmController.CreateVmDeployments(SubscriptionId, UserName, vmConfigs);

                var vmRoleDeploymentOpAsyncData = new VmRoleDeploymentOpAsyncData();
                foreach (var deployment in deployments)
                {
                    // ResourceId is parsed as the VM config id that GetAsyncResult later loads;
                    // int.Parse throws if it is not a whole number.
                    vmRoleDeploymentOpAsyncData.RoleVmInstanceDeployments.Add(new VmRoleInstanceDeploymentInfo
                    {
                        VmName = deployment.ResourceName,
                        DeploymentId = deployment.DeploymentId,
                        VmConfigId = int.Parse(deployment.ResourceId),
                    });
                }

                // The JSON state here is what GetAsyncResult later deserializes; the same
                // deployment list is also returned as an output parameter.
                return OperationResult.GetWaitForAsyc(
                    "Vm deployment started",
                    new JsonObject(vmRoleDeploymentOpAsyncData).ToString(),
                    0,
                    new JsonParameters
                    {
                        {"VmRoleInstanceDeployments", vmRoleDeploymentOpAsyncData.RoleVmInstanceDeployments}
                    });
            }
        }

        /// <summary>
        /// Polls the VM configs named in the state written by Execute and decides, VM by VM in list
        /// order, whether to fail, wait again or report success.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            var vmRoleDeploymentOpAsyncData = JsonConvert.DeserializeObject<VmRoleDeploymentOpAsyncData>(asyncState);

            using (IVConnectOpsProviderRepository repository = RepositoryFactory.Create())
            {
                foreach (var roleVmDeploymentInfo in vmRoleDeploymentOpAsyncData.RoleVmInstanceDeployments)
                {
                    // Each config is loaded by the subscription and the config id parsed from the
                    // deployment's ResourceId.
                    var vmConfigData = repository.GetVMConfig(SubscriptionId, roleVmDeploymentInfo.VmConfigId);
                    var erroredDeploymentInfo = new List<string>();

                    // Created lets the loop move to the next VM; Error and Deleted end the whole
                    // batch with an error at once.
                    switch (vmConfigData.CurrentState)
                    {
                        case ResourceConfigState.Created:
                            break;
                        case ResourceConfigState.Error:
                            return OperationResult.GetCompletedWithError($"Vm '{vmConfigData.VMName}' (Id {vmConfigData.Id}) deployment is failed with state {vmConfigData.CurrentState}");
                        case ResourceConfigState.Deleted:
                            return OperationResult.GetCompletedWithError($"Vm '{vmConfigData.VMName}' (Id {vmConfigData.Id}) deployment is is failed with state {vmConfigData.CurrentState}({vmConfigData.LastOperationMessage})");
                        default:
                            // The list is created anew for each VM, so it holds at most this one
                            // entry, and the first unfinished VM decides the result.
                            erroredDeploymentInfo.Add($"Vm '{vmConfigData.VMName}' (Id {vmConfigData.Id}) still doesn't have a valid state");
                            break;
                    }

                    if (erroredDeploymentInfo.Count > 0)
                    {
                        // A failed operation status turns a still-pending VM into a final error,
                        // and the original async state goes back with it.
                        if (vmConfigData.OperationStatus == ResourceConfigOperationStatus.Failed)
                        {
                            return OperationResult.GetCompletedWithError($"Vm '{vmConfigData.VMName}'(Id {vmConfigData.Id}) is deployment is not successful with {vmConfigData.OperationStatus} state ({vmConfigData.LastOperationMessage})", null, asyncState);
                        }

                        // The same state object is handed back, so the next poll checks every VM
                        // again from the start of the list.
                        return OperationResult.GetWaitForAsyc(string.Format("Vms deployments failure {0}", string.Join(",", erroredDeploymentInfo)), vmRoleDeploymentOpAsyncData);
                    }
                }
            }

            // Reached only when every VM config is Created, or when the state holds no
            // deployments.
            return OperationResult.GetSuccess("Vm deployments are completed", null);
        }

        /// <summary>
        /// Gathers a value for each configurable template parameter from InputParameters, and
        /// throws if any required parameter has no value; the result is checked with
        /// CheckInputParamsForSafePowerShellUse before it is returned.
        /// </summary>
        private ParameterValues GetTemplateParamValues(VMTemplateDef vmTemplate) 
        {
            ParameterValues paramValues = new ParameterValues();
            ParamDef paramDef = vmTemplate.TemplateParamDefExpress;

            List<Parameter> RequiredParams = new List<Parameter>();
            foreach (Section section in paramDef.Sections) {
                foreach (Category category in section.Categories) {
                    foreach (Parameter Template in category.Parameters) {
                        if (Template.IsConfigurable) {
                            // A parameter name seen earlier in another section or category is
                            // skipped, so the first definition and value win.
                            if (!paramValues.Values.Any((ParamVal x) => x.Name == Template.Name)) {
                                // Values are looked up by the exact parameter name as a key in
                                // InputParameters.
                                if (InputParameters.ContainsKey(Template.Name)) {
                                    paramValues.Values.Add(new ParamVal {
                                        Name = Template.Name, 
                                        Type = Template.Type, 
                                        Value = InputParameters[Template.Name]
                                    });
                                }
                                else if ((Template.Validation != null && Template.Validation.Required)) {
                                    // Missing required parameters are gathered, not thrown one by
                                    // one, so the caller learns them all at once.
                                    RequiredParams.Add(Template);
                                }
                            }
                        }
                    }
                }
            }
            // Two missing parameters A and B give one exception with the message "Missing required
            // parameters A,B.".
            if (RequiredParams.Count > 0) {
                string requiredParamsNames = string.Join(",", RequiredParams.Select(x => x.Name));
                throw new Exception(string.Format("Missing required parameters {0}.", requiredParamsNames));
            }
            // Runs on the values as received, so encrypted password values are checked in their
            // encrypted form here as well.
            CheckInputParamsForSafePowerShellUse(paramValues);
            return paramValues;
        }

        /// <summary>
        /// Every collected value, password values included (again once decrypted), goes through
        /// InputTextSanitizer together with its parameter name. The method is virtual so derived
        /// operations can replace the check.
        /// </summary>
        protected virtual void CheckInputParamsForSafePowerShellUse(ParameterValues paramValues)
        {
            // A null set of values is accepted and nothing is checked.
            if (paramValues == null) return;
            foreach (ParamVal param in paramValues.Values)
            {
                InputTextSanitizer.Validate(param.Value, param.Name);
            }
        }

        #region VmRoleDeploymentOpAsyncData

        /// <summary>
        /// The async state for a batch: Execute fills and serializes it, and GetAsyncResult
        /// deserializes it to know which VM configs to poll.
        /// </summary>
        public class VmRoleDeploymentOpAsyncData
        {
            public VmRoleDeploymentOpAsyncData()
            {
                // The list is created up front so Execute can add entries directly to a new
                // instance.
                RoleVmInstanceDeployments = new List<VmRoleInstanceDeploymentInfo>();
            }

            private List<VmRoleInstanceDeploymentInfo> roleVmInstanceDeployments;
            public List<VmRoleInstanceDeploymentInfo> RoleVmInstanceDeployments
            {
                get { return roleVmInstanceDeployments; }
                set { roleVmInstanceDeployments = value; }
            }
        }

        #endregion VmRoleDeploymentOpAsyncData

        #region VmRoleInstanceDeploymentInfo

        /// <summary>
        /// One entry per deployed VM: the controller's deployment id, the VM config id polled in
        /// the repository, and the VM name.
        /// </summary>
        public class VmRoleInstanceDeploymentInfo
        {
            private long deploymentId;
            public long DeploymentId
            {
                get { return deploymentId; }
                set { deploymentId = value; }
            }

            /// <summary>
            /// Parsed from the deployment's ResourceId in Execute; GetAsyncResult uses it to load
            /// the VM config.
            /// </summary>
            private int vmConfigId;
            public int VmConfigId
            {
                get { return vmConfigId; }
                set { vmConfigId = value; }
            }

            private string vmName;
            public string VmName
            {
                get { return vmName; }
                set { vmName = value; }
            }
        }

        #endregion VmRoleInstanceDeploymentInfo
    }
}
