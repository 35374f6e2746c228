/*
 * Deploys a number of VMs from one named VM template under a subscription, and then reports on
 * their progress. Execute resolves the template and a subscription connection that has a default
 * policy, picks a compute instance, checks the subscription quota for the whole batch and builds
 * one create request per free VM name. It then starts the deployments and returns a wait result
 * that carries each VM's config id. GetAsyncResult later reads that data back from JSON and polls
 * each VM config's state until all are active or one has failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelbeLix.Operations.Common;
using Newtonsoft.Json;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class VmRoleDeployOperation : VConnectOperation
    {
        public VmRoleDeployOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public string SubscriptionId { get; set; }

        public string UserName { get; set; }

        public string ResourceGroupName { get; set; }

        public string VmTemplateName { get; set; }

        public string ComputeInstanceSize { get; set; }

        /// <summary>
        /// Minimum core count; CheckComputeInstanceMatch rejects instances with fewer cores when no
        /// size name is given.
        /// </summary>
        public int CpuCores { get; set; }

        /// <summary>
        /// Minimum memory in MB, applied the same way as CpuCores.
        /// </summary>
        public int MemoryMb { get; set; }

        public string RoleName { get; set; }

        public string VmName { get; set; }

        public int InstanceCount { get; set; }

        /// <summary>
        /// Text placed between the base name and the numeric index of each generated VM name; null
        /// is treated as empty.
        /// </summary>
        public string VmNameIndexSeperator { get; set; }

        /// <summary>
        /// When true, non-empty secure string parameter values arrive protected and are unprotected
        /// before they are used.
        /// </summary>
        public bool IsSecureParamsEncrypted { get; set; }


        public override OperationResult Execute()
        {
            var createVmsInput = new List<CreateVMConfigInput>();
            using (var repository = this.RepositoryFactory.Create())
            {
                var template = ResourceTemplateDeploymentHelper.GetTemplate(repository, this.VmTemplateName);
                // The parameter spec is loaded separately by template id and merged into the
                // template definition on the next call.
                var paramSpec = repository.GetVMTemplateParamSpec(((IVMTemplateDefData)template).VMTemplateId);
#pragma warning disable 0618
                var resTemplate = VMTemplateDefsService.CreateVMTemplateDef(false, template, paramSpec, null);
#pragma warning restore 0618
                // A null definition ends the operation with a template-not-found error before any
                // connection or quota lookup.
                if (resTemplate == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format(Strings.Error_VMTemplateNotFoundSubscription, this.SubscriptionId,
                        this.VmTemplateName));
                }

                var subscriptionConnectionsList = repository.GetSubscriptionConnectionInfos(this.SubscriptionId, resTemplate.ConnectionType);
                // Only a connection of the template's type that has a default policy can be used;
                // the first one found is taken.
                var subscriptionConnection = subscriptionConnectionsList.FirstOrDefault(conn => conn.DefaultPolicyExistForConnectionType == true);
                if (subscriptionConnection == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format(Strings.Error_SubscriptionSubscribedconnectiondefaultpolicienotfound, this.SubscriptionId, resTemplate.Description, resTemplate.VMTemplateId));
                }

                var controller = ConnectionManager.GetTenantVMController((IVConnectRepositoryFactory)this.RepositoryFactory, subscriptionConnection.ConnectionId);
                ComputeInstanceOut computeInstance = null;
                // Azure templates take their instance list from the Azure provider, while other
                // connection types ask the tenant controller for its create options.
                if (resTemplate.ConnectionType == ConnectionTypes.CloudAzure)
                {
                    var availableComputeInstanceOuts = AzureConnectionProvider.GetAvailableComputeInstanceOuts(template, repository);
                    computeInstance = GetComputeInstanceOut(availableComputeInstanceOuts);
                }
                else
                {
                    var options = controller.GetCreateVMOptions(this.SubscriptionId, this.UserName, subscriptionConnection);
                    // The 1-core/256 MB instance is added from the repository when XS is requested
                    // by name or by exact cores and memory, so that the selection below can find
                    // it even if the controller did not offer it.
                    if (this.ComputeInstanceSize == "XS" || (this.CpuCores == 1 && this.MemoryMb == 256))
                    {
                        var computeInstanceSmall = repository.GetComputeInstance(1, 256);
                        if (computeInstanceSmall != null)
                        {
                            options.ComputeInstances.Add(new ComputeInstanceOut(computeInstanceSmall));
                        }
                    }

                    computeInstance = GetComputeInstanceOut(options.ComputeInstances);
                }
                // A null result comes from GetComputeInstanceOutForSize when no instance matches
                // the requested size.
                if (computeInstance == null)
                {
                    return OperationResult.GetCompletedWithError(
                        string.Format(Strings.Error_ComputeInstancesNotFoundSubscription,
                                              this.SubscriptionId, resTemplate.DisplayName, resTemplate.VMTemplateId,
                                              resTemplate.ConnectionId, resTemplate.ConnectionType, this.ComputeInstanceSize));
                    
                }

                // The quota is checked for the whole batch by multiplying per-instance values by
                // InstanceCount. For example, 2 cores, 4096 MB and 3 instances are checked as 6
                // cores, 12288 MB and 3 VMs, together with the template disk size times 3.
                var within = repository.GetSubscriptionQuotaUsageInfo(this.SubscriptionId).IsWithinLimits(computeInstance.CPUCores * this.InstanceCount, computeInstance.MemoryMB * this.InstanceCount, this.InstanceCount, resTemplate.TotalHardDiskSizeGB * this.InstanceCount, out var errorMessage);
                if (!within)
                {
                    return OperationResult.GetCompletedWithError(string.Format(Strings.Error_DeploymentQuotaLimitExceeded, errorMessage));
                }
                int vmCount = 0;
                int createdCount = 0;
                string vmName;

                // Names are built as base, separator, index. For example, VmName "web" and
                // separator "-" give "web-0", "web-1" and so on, and a name already in use is
                // skipped.
                var serialIndexSeparator = this.VmNameIndexSeperator ?? "";
                while (createdCount < this.InstanceCount)
                {
                    // vmCount counts every name tried, taken or not, so indexes keep rising past
                    // skipped names. Falls back to RoleName when VmName is null.
                    vmName = (this.VmName ?? this.RoleName) + serialIndexSeparator + vmCount++;
                    if (controller.IsVMNameInUse(new ValidateVMNameInput() { SubscriptionId = this.SubscriptionId, VMName = vmName, ConnectionId = subscriptionConnection.ConnectionId }))
                    {
                        // If the name just tried is taken and 10000 or more has already been
                        // reached as an index, the operation gives up rather than keep probing.
                        if (vmCount > 10000)
                        {
                            return OperationResult.GetCompletedWithError(Strings.Error_VmNameAlreadyTaken_PleasechooseadifferentIndexSe);
                        }

                        continue;
                    }

                    // Built again for each VM, so every request gets its own ParameterValues and
                    // the in-place unprotect below affects only this instance. Throws if a
                    // required parameter is missing.
                    var paramValues = this.GetTemplateParametersJson(resTemplate);
                    if (paramValues?.Values != null)
                    {
                        foreach (var tmpVal in paramValues.Values)
                        {
                            // Only non-empty secure string values are decrypted, and only when the
                            // caller marked the secure parameters as encrypted.
                            if (tmpVal.Type == Parameter.SecureStringType && !string.IsNullOrEmpty(tmpVal.Value) && IsSecureParamsEncrypted)
                            {
                                tmpVal.Value = DataProtector.Unprotect(tmpVal.Value, "StringEncryptionSecret");
                            }
                        }

                        // The decrypted values are checked again, as the values sent plainly were.
                        this.CheckInputParamsForSafePowerShellUse(paramValues);
                    }

                    // Requests are only collected here; nothing is created until all InstanceCount
                    // names have been found.
                    createVmsInput.Add(new CreateVMConfigInput
                    {
                        VMName = vmName,
                        ConnectionType = subscriptionConnection.ConnectionType,
                        ConnectionId = subscriptionConnection.ConnectionId,
                        VMTemplateId = resTemplate.VMTemplateId,
                        ComputeInstanceId = computeInstance.Id,
                        TemplateParamValues = paramValues,
                        ResourceGroupName = this.ResourceGroupName
                    });
                    createdCount++;
                }

                // One deployment per request is expected back. Its ResourceId must parse as an
                // int, because it becomes the VM config id that GetAsyncResult polls.
                var deployments = controller.CreateVmDeployments(this.SubscriptionId, this.UserName, createVmsInput);
                var data = new VmRoleDeploymentOpAsyncData();

                foreach (var deployment in deployments)
                {
                    data.RoleVmInstanceDeployments.Add(new VmRoleInstanceDeploymentInfo
                    {
                        VmName = deployment.ResourceName,
                        DeploymentId = deployment.DeploymentId,
                        VmConfigId = int.Parse(deployment.ResourceId)
                    });
                }

                // The data object is what GetAsyncResult later receives as JSON, so its shape must
                // stay in step with VmRoleDeploymentOpAsyncData.
                return OperationResult.GetWaitForAsyc(Messages.Msg_VmDeploymentInitiated, data, 0);
            }
        }

        /// <summary>
        /// Checks VMs in stored order and stops at the first one that is failed, deactivating or
        /// still pending. Success is returned only when every listed VM config is Active, which
        /// includes an empty list.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            var data = JsonConvert.DeserializeObject<VmRoleDeploymentOpAsyncData>(asyncState);

            using (var repository = this.RepositoryFactory.Create())
            {
                foreach (var vmInstanceDeploymentInfo in data.RoleVmInstanceDeployments)
                {
                    var vmConfig = repository.GetVMConfig(this.SubscriptionId, vmInstanceDeploymentInfo.VmConfigId);
                    // Recreated for each VM, so it holds at most the current VM, and the wait
                    // message names only the first pending one.
                    var pendingResourceDeployments = new List<string>();

                    switch (vmConfig.CurrentState)
                    {
                        case ResourceConfigState.Failed:
                            return OperationResult.GetCompletedWithError(string.Format(Strings.Error_VmDeploymentFailed_Check, vmConfig.VMName, vmConfig.Id, vmConfig.CurrentState));
                        case ResourceConfigState.Deactivating:
                            return OperationResult.GetCompletedWithError(string.Format(Strings.Error_VmDeploymentFailedOrCancelled, vmConfig.VMName, vmConfig.Id, vmConfig.CurrentState, vmConfig.LastOperationMessage));
                        case ResourceConfigState.Active:
                            break;
                        // Any state other than Failed, Deactivating or Active counts as still in
                        // progress.
                        default:
                            pendingResourceDeployments.Add(string.Format(Strings.VmResourceDeploymentWithVmId, vmConfig.VMName, vmConfig.Id));

                            break;

                    }

                    if (pendingResourceDeployments.Count > 0)
                    {
                        // A VM that is still in progress but whose operation status is Error is
                        // reported as failed instead of being polled again.
                        if (vmConfig.OperationStatus == ResourceConfigOperationStatus.Error)
                        {
                            return OperationResult.GetCompletedWithError(string.Format(Strings.Error_VmDeploymentFailedOrCancelled, vmConfig.VMName, vmConfig.Id, vmConfig.OperationStatus, vmConfig.LastOperationMessage), null, asyncState);
                        }

                        return OperationResult.GetWaitForAsyc(string.Format(Messages.Msg_VmDeploymentPendingWithVmIds, string.Join(", ", pendingResourceDeployments)), data, 0);
                    }
                }
            }

            return OperationResult.GetSuccess(Messages.Msg_VmDeploymentSuccess);
        }



        /// <summary>
        /// Walks every section, category and parameter of the template's parameter definition and
        /// keeps only configurable parameters. The first parameter with a given name wins and later
        /// duplicates are ignored. Values come from the operation's input parameters by exact name.
        /// Required parameters without input are collected so that one exception can list all of
        /// them, for example "a, b".
        /// </summary>
        private ParameterValues GetTemplateParametersJson(VMTemplateDef templateDef)
        {
            var templateParamValues = new ParameterValues();

            var paramDef = templateDef.TemplateParamDefExpress;
            List<Parameter> requiredParamListNotPresent = new List<Parameter>();
            foreach (var section in paramDef.Sections)
            {

                foreach (var category in section.Categories)
                {
                    foreach (var parameter in category.Parameters)
                    {
                        // Non-configurable parameters are never taken from input, even if a value
                        // with that name was supplied.
                        if (!parameter.IsConfigurable)
                            continue;
                        if (templateParamValues.Values.Any(p => p.Name == parameter.Name))
                            continue;

                        if (this.InputParameters.ContainsKey(parameter.Name))
                        {
                            templateParamValues.Values.Add(new ParamVal()
                            {
                                Name = parameter.Name,
                                Type = parameter.Type,
                                Value = this.InputParameters[parameter.Name]
                            });
                        }
                        else if (parameter.Validation != null && parameter.Validation.Required)
                        {
                            requiredParamListNotPresent.Add(parameter);
                        }
                    }
                }
            }

            if (requiredParamListNotPresent.Count > 0)
            {
                var paramNames = string.Join(", ", requiredParamListNotPresent.Select(p => p.Name));
                throw new Exception(string.Format(Strings.ErrInVMInput_ResourceTemplateRequiredParamtersNotFoundInTheinput, paramNames));
            }

            // Values are validated here as received, before any secure value is unprotected in
            // Execute.
            this.CheckInputParamsForSafePowerShellUse(templateParamValues);

            return templateParamValues;
        }

        /// <summary>
        /// An empty or null size name selects by minimum cores and memory; otherwise the instance
        /// is looked up by size name.
        /// </summary>
        private ComputeInstanceOut GetComputeInstanceOut(List<ComputeInstanceOut> computeInstances)
        {
            if (string.IsNullOrEmpty(ComputeInstanceSize))
            {
                return GetComputeInstanceOutWithoutSize(computeInstances);
            }

            return GetComputeInstanceOutForSize(computeInstances, ComputeInstanceSize);
        }

        /// <summary>
        /// Returns the first instance that meets both the CpuCores and MemoryMb minimums. If none
        /// qualifies, it falls back to the first instance in the list, and First throws when the
        /// list is empty.
        /// </summary>
        private ComputeInstanceOut GetComputeInstanceOutWithoutSize(List<ComputeInstanceOut> computeInstances)
        {
            var computeForCore = computeInstances.FirstOrDefault(c => CheckComputeInstanceMatch(c));
            if (computeForCore != null)
            {
                return computeForCore;
            }

            var biggestMemoryForCore = computeInstances.FirstOrDefault(c => CheckComputeInstanceMatch(c));
            if (biggestMemoryForCore != null)
            {
                return biggestMemoryForCore;
            }

            return computeInstances.First();
        }

        /// <summary>
        /// Tries three matches in order: the 1-core/256 MB instance for "XS", then an exact Name or
        /// DisplayName, then an exact Size. Returns null when none hit.
        /// </summary>
        private static ComputeInstanceOut GetComputeInstanceOutForSize(List<ComputeInstanceOut> computeInstances, string instanceSize)
        {
            var matching = computeInstances.FirstOrDefault(c => instanceSize == "XS" && c.CPUCores == 1 && c.MemoryMB == 256);
            if (matching == null)
            {
                matching = computeInstances.FirstOrDefault(c => c.Name == instanceSize || c.DisplayName == instanceSize);
            }

            if (matching == null)
            {
                matching = computeInstances.FirstOrDefault(c => c.Size == instanceSize);
            }

            return matching;
        }

        /// <summary>
        /// Passes each parameter value and its name to InputTextSanitizer.Validate. Virtual, so a
        /// subclass can change the check. A null collection is accepted and does nothing.
        /// </summary>
        protected virtual void CheckInputParamsForSafePowerShellUse(ParameterValues paramValues)
        {
            if (paramValues == null)
            {
                return;
            }

            foreach (var paramVal in paramValues.Values)
            {
                InputTextSanitizer.Validate(paramVal.Value, paramVal.Name, true);
            }
        }

        /// <summary>
        /// A candidate qualifies when it has at least as many cores and at least as much memory as
        /// requested. With defaults of 0, any instance qualifies.
        /// </summary>
        private bool CheckComputeInstanceMatch(ComputeInstanceOut matchCandidate)
        {
            if (matchCandidate.CPUCores < this.CpuCores)
            {
                return false;
            }

            if (matchCandidate.MemoryMB < this.MemoryMb)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Async state that is passed from Execute to GetAsyncResult. The constructor creates the
        /// list so that a new object can be filled at once.
        /// </summary>
        public class VmRoleDeploymentOpAsyncData
        {
            public VmRoleDeploymentOpAsyncData()
            {
                this.RoleVmInstanceDeployments = new List<VmRoleInstanceDeploymentInfo>();
            }

            public List<VmRoleInstanceDeploymentInfo> RoleVmInstanceDeployments { get; set; }
        }

        /// <summary>
        /// VmConfigId is the key GetAsyncResult uses for lookups; the VM name and deployment id are
        /// carried along with it.
        /// </summary>
        public class VmRoleInstanceDeploymentInfo
        {
            public long DeploymentId { get; set; }
            public int VmConfigId { get; set; }
            public string VmName { get; set; }
        }

    }
}
