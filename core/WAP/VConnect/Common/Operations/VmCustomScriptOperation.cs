/*
 * Deploys a batch of VMs for a subscription from a named template and compute size, then tracks
 * them as an asynchronous operation. Execute resolves the connection, template and compute
 * instance, checks the subscription quota for the whole batch, and picks VM names that are not in
 * use. It then builds template parameter values for each VM from the input parameters and starts
 * the deployments. It returns a wait result carrying each VM's name, deployment id and config id.
 * GetAsyncResult receives that data back as a JSON string and polls each VM config's state, so
 * SubscriptionId must be set for both calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class VmCustomScriptOperation : VConnectOperation
    {
        public VmCustomScriptOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public String SubscriptionId { get; set; }

        public String UserName { get; set; }

        public String ResourceGroupName { get; set; }

        public String ConnectionType { get; set; }

        public String ConnectionName { get; set; }

        public String VmTemplateName { get; set; }

        /// <summary>
        /// Matched against compute instance names by exact name, then prefix, then suffix, all
        /// ignoring case.
        /// </summary>
        public String ComputeInstanceSize { get; set; }

        public String RoleName { get; set; }

        /// <summary>
        /// Number of VMs to create; zero or a negative value makes the naming loop add nothing, so
        /// an empty list is passed on for deployment.
        /// </summary>
        public int InstanceCount { get; set; }

        /// <summary>
        /// Text placed between RoleName and the numeric index; when null, the default separator
        /// from resources is used.
        /// </summary>
        public String VmNameIndexSeperator { get; set; }

        public override OperationResult Execute()
        {
            ConnectionTypeEnum connectionType;
            // The connection type text must name a ConnectionTypeEnum member; otherwise the
            // operation ends with an error before any repository is opened.
            if (!Enum.TryParse(ConnectionType, out connectionType))
                return OperationResult.GetCompletedWithError(string.Format(Resources.WorkflowImportErrors_InvalidConnectionTypeParameter, ConnectionType));

            var vmInputCollection = new List<CreateVMConfigInput>();

            using (var repository = RepositoryFactory.Create())
            {
                var connectionInfo = GetConnecitonInfo(repository, connectionType);
                if (connectionInfo == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format(Resources.VmOpsApiImport_SpecificConnectionNameNotFound, SubscriptionId, ConnectionName, ConnectionType));
                }

                // The VM controller is bound to the resolved connection's id, and its create
                // options supply both the templates and compute instances searched below.
                var vmManager = ConnectionManager.GetTenantVMController((IVConnectRepositoryFactory)RepositoryFactory, connectionInfo.ConnectionId);
                var createVmOptions = vmManager.GetCreateVMOptions(SubscriptionId, UserName, connectionInfo);

                var template = GetVMTemplate(createVmOptions.TemplateDefs);
                if (template == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format(Resources.VmOpsApiImport_VMTemplateForSubscriptionNotFound, SubscriptionId, ConnectionName, ConnectionType, VmTemplateName));
                }

                var computeInstance = GetSelectedComputeInstanceByName(createVmOptions);
                if (computeInstance == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format(Resources.VmOpsApiImport_ComputeInstanceByName, SubscriptionId, ConnectionName, ConnectionType, ComputeInstanceSize));
                }

                //check subscription quota
                var totalVCpu = computeInstance.CPUCores * InstanceCount;
                // Memory is cast to long so the product is computed in 64 bits; for example, 2048
                // MB times 3 instances gives 6144.
                var totalMemoryInMb = (long)(computeInstance.MemoryMB) * InstanceCount;
                // since assumption is we are deploying 1 OS drive per VM created we will 
                // always use x1 the template hard disk space no matter what
                var totalDiskSizeInGb = template.TotalHardDiskSizeGB * InstanceCount;
                string overLimitStr;

                // Quota is checked once for the whole batch rather than per VM, so either every VM
                // is attempted or none is, and overLimitStr names what was exceeded.
                if (!repository.GetSubscriptionQuotaUsageInfo(SubscriptionId).IsWithinLimits(totalVCpu, totalMemoryInMb, InstanceCount, totalDiskSizeInGb, out overLimitStr))
                {
                    return OperationResult.GetCompletedWithError(string.Format(Resources.VMController_SingleDeploymentQuotaExceeded, overLimitStr));
                }

                // vmSeq is the next index to try and never resets, while noActualCreations counts
                // only names actually taken. With RoleName "web", separator "-" and "web-0" in
                // use, the loop skips to "web-1".
                int vmSeq = 0;
                int noActualCreations = 0;
                var vmNameIndexer = (VmNameIndexSeperator ?? Resources.VmController_VmNameSuffixSeperatorDefault);
                while (noActualCreations < InstanceCount)
                {
                    string vmName = RoleName + vmNameIndexer + vmSeq++;
                    if (vmManager.IsVMNameInUse(new ValidateVMNameInput()
                    {
                            SubscriptionId =SubscriptionId,
                            VMName = vmName,
                            ConnectionId = connectionInfo.ConnectionId,
                    }))
                    {
                        // Reached only for an in-use name. Because vmSeq was already incremented,
                        // this fires when the name with index 10000 is taken, even if indexes 0 to
                        // 9999 were also all taken.
                        if (vmSeq > 10000)
                        {
                            return OperationResult.GetCompletedWithError(message: "No non-existent VM names found up to a limit of 10000");                            
                        }
                        continue;
                    }

                    // Built again for each VM from the same inputs. A missing required parameter
                    // throws out of Execute rather than returning an error result.
                    var templateParamValues = GetParameterValuesForTemplate(template);
                    vmInputCollection.Add(new CreateVMConfigInput()
                    {
                        VMName = vmName,
                        ConnectionType = connectionType,
                        ConnectionId = connectionInfo.ConnectionId,
                        VMTemplateId = template.VMTemplateId,
                        ComputeInstanceId = computeInstance.Id,
                        TemplateParamValues = templateParamValues,
                        ResourceGroupName = this.ResourceGroupName
                    });

                    noActualCreations++;
                }

                // Each returned deployment's ResourceId must parse as an int, since it is stored
                // as the VM config id that GetAsyncResult later looks up.
                var deployments = vmManager.CreateVmDeployments(SubscriptionId, UserName, vmInputCollection);
                var operationStateTrackData = new VmRoleDeploymentOpAsyncData();
                foreach (var dep in deployments)
                {
                    operationStateTrackData.RoleVmInstanceDeployments.Add(new VmRoleInstanceDeploymentInfo()
                    {
                        VmName = dep.ResourceName,
                        DeploymentId = dep.DeploymentId,
                        VmConfigId = int.Parse(dep.ResourceId),
                    });
                }

                // The tracking data becomes the async state that the polling side hands back to
                // GetAsyncResult as JSON.
                return OperationResult.GetWaitForAsyc(Resources.VmOperations_DeployVm, operationStateTrackData);
            }
        }

        /// <summary>
        /// With no ConnectionName, the first connection of the requested type for the subscription
        /// is used; otherwise the lookup is by name, and either path may return null.
        /// </summary>
        private ISubscriptionConnectionsData GetConnecitonInfo(IVConnectOpsProviderRepository repository, ConnectionTypeEnum connectionType)
        {
            ISubscriptionConnectionsData connection = null;

            if (string.IsNullOrEmpty(ConnectionName))
            {
                connection = repository.GetSubscriptionConnectionInfos(SubscriptionId, connectionType).FirstOrDefault();
            }
            else
            {
                connection = repository.GetSubscriptionConnectionInfo(SubscriptionId, connectionType, ConnectionName);
            }

            return connection;
        }

        /// <summary>
        /// VMs are checked in the order they were deployed. Error or Removed ends the whole
        /// operation with an error, Active moves on, and any other state returns a wait at once, so
        /// later VMs are not checked on that poll. Only when every VM is Active, or the list is
        /// empty, does the loop finish and report success.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            var asyncActionData = JsonConvert.DeserializeObject<VmRoleDeploymentOpAsyncData>(asyncState);

            using (var repository = RepositoryFactory.Create())
            {

                foreach (var roleInstanceDeployment in asyncActionData.RoleVmInstanceDeployments)
                {
                    var vmConfig = repository.GetVMConfig(SubscriptionId, roleInstanceDeployment.VmConfigId);

                    List<string> roleInstancesToWaitFor = new List<string>();
                    // Get status of instance deployment
                    switch (vmConfig.CurrentState)
                    {
                        case (ResourceConfigState.Error):
                            return OperationResult.GetCompletedWithError(message: String.Format(
                                "The VM '{0}' '{1}' creation went to a an error state '{2}'.", vmConfig.VMName,
                                vmConfig.Id, vmConfig.CurrentState));

                        case (ResourceConfigState.Removed):
                            return OperationResult.GetCompletedWithError(message: String.Format(
                                "The VM '{0}' '{1}' creation was cleaned up '{2}' '{3}'.", vmConfig.VMName, vmConfig.Id,
                                vmConfig.CurrentState, vmConfig.LastOperationMessage));

                        case (ResourceConfigState.Active):
                            // Nothing to do
                            break;

                        default:
                            roleInstancesToWaitFor.Add(String.Format("TenantVMName '{0}', vmconfigId={1}", vmConfig.VMName, vmConfig.Id));
                            break;
                    }

                    // If we have instances to wait for, continue the delay
                    if (roleInstancesToWaitFor.Count > 0)
                    {
                        // The same tracking data is passed back as the new async state, so the
                        // next poll checks every VM again from the first.
                        return OperationResult.GetWaitForAsyc(message: String.Format("Waiting for VMs to complete: '{0}'", String.Join(", ", roleInstancesToWaitFor)), asyncState: asyncActionData);
                    }
                }
            }

            return OperationResult.GetSuccess("Successfully deployed VMs");
        }

        /// <summary>
        /// Walks every section, category and parameter of the template's express parameter
        /// definition. Only configurable parameters are considered, and a name already added is
        /// skipped, compared ignoring case under the current culture, so the first provided
        /// occurrence wins. A provided value is copied from InputParameters. A missing one is
        /// collected only when its validation marks it required, and all such names are reported
        /// together in one exception.
        /// </summary>
        private ParameterValues GetParameterValuesForTemplate(VMTemplateDef vmTemDef)
        {
            ParameterValues paramValues = new ParameterValues();

            ParamDef templateParams = vmTemDef.TemplateParamDefExpress;
            List<Parameter> missingParameters = new List<Parameter>();

            foreach (Section section in templateParams.Sections)
            {
                foreach (Category category in section.Categories)
                {
                    foreach (Parameter templateParam in category.Parameters)
                    {
                        if (templateParam.IsConfigurable
                            && !paramValues.Values.Any(p => p.Name.Equals(templateParam.Name, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // Check if value is provided for the parameter
                            if (InputParameters.ContainsKey(templateParam.Name))
                            {
                                paramValues.Values.Add(new ParamVal()
                                {
                                    Name = templateParam.Name,
                                    Type = templateParam.Type,
                                    Value = InputParameters[templateParam.Name]
                                });
                            }
                            else
                            {
                                // Check if its an required parameter, if yes track missing values
                                if (templateParam.Validation != null 
                                    && templateParam.Validation.Required)
                                {
                                    missingParameters.Add(templateParam);
                                }
                            }
                        }
                    }
                }
            }

            if (missingParameters.Count > 0)
            {
                var missingRequiredParamsStr = string.Join(", ", missingParameters.Select(m => m.Name));
                throw new Exception(string.Format("Missing required parameters {0}.", missingRequiredParamsStr));
            }

            // Runs only after every required parameter is present, on exactly the values that will
            // be sent with the deployment.
            CheckInputParamsForSafePowerShellUse(paramValues);

            return paramValues;
        }

        /// <summary>
        /// Each step runs only when the previous one found nothing, and each takes the first match
        /// in list order. For example, "Medium" exactly matches an instance named "medium" before
        /// the prefix match "MediumHigh" is tried.
        /// </summary>
        private ComputeInstanceOut GetSelectedComputeInstanceByName(CreateVMOptions createOptions)
        {
            return createOptions.ComputeInstances.FirstOrDefault(comp => comp.Name.Equals(ComputeInstanceSize, StringComparison.InvariantCultureIgnoreCase)) //Exact match ignore case
                ?? createOptions.ComputeInstances.FirstOrDefault(comp => comp.Name.StartsWith(ComputeInstanceSize, StringComparison.InvariantCultureIgnoreCase)) //start with
                    ?? createOptions.ComputeInstances.FirstOrDefault(comp => comp.Name.EndsWith(ComputeInstanceSize, StringComparison.InvariantCultureIgnoreCase)); //end with
        }
        
        /// <summary>
        /// Four passes of decreasing strictness: exact match, exact match ignoring case, prefix and
        /// suffix. For templates "WebBase" and "WebBaseLarge" with the name "webbase", the first
        /// pass finds nothing and the second returns "WebBase".
        /// </summary>
        private VMTemplateDef GetVMTemplate(List<VMTemplateDef> templates)
        {
            return templates.FirstOrDefault(t => t.DisplayName == VmTemplateName) //Exact match with case
                ?? templates.FirstOrDefault(t => t.DisplayName.ToLowerInvariant() == VmTemplateName.ToLowerInvariant()) //Exact match ignore case
                    ?? templates.FirstOrDefault(t => t.DisplayName.StartsWith(VmTemplateName, StringComparison.InvariantCultureIgnoreCase)) //start with
                        ?? templates.FirstOrDefault(t => t.DisplayName.EndsWith(VmTemplateName, StringComparison.InvariantCultureIgnoreCase)); //end with
        }

        /// <summary>
        /// Checks the input parameters for unsafe values. If 
        /// an unsafe value is detected, raises an exception
        /// </summary>
        protected virtual void CheckInputParamsForSafePowerShellUse(ParameterValues paramValues)
        {
            // A null collection is treated as nothing to check.
            if (paramValues == null)
            {
                return;
            }

            foreach (var paramValue in paramValues.Values)
            {
                // Each value is validated along with its parameter name, so any failure can
                // identify which input was rejected.
                InputTextSanitizer.Validate(paramValue.Value, paramValue.Name);
            }
        }

        /// <summary>
        /// A custom class to keep track of the list of deployment ids associated with every VmConfigData object
        /// </summary>
        public class VmRoleDeploymentOpAsyncData
        {
            public VmRoleDeploymentOpAsyncData()
            {
                // The list is created up front so Execute can add deployments without a null
                // check.
                RoleVmInstanceDeployments = new List<VmRoleInstanceDeploymentInfo>();
            }
            public List<VmRoleInstanceDeploymentInfo> RoleVmInstanceDeployments { get; set; }
        }

        public class VmRoleInstanceDeploymentInfo
        {
            public long DeploymentId { get; set; }

            /// <summary>
            /// Parsed from the deployment's ResourceId, and used with SubscriptionId to read the VM
            /// config state while polling.
            /// </summary>
            public int VmConfigId { get; set; }

            public string VmName { get; set; }
        }
    }
}
