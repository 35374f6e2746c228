/*
 * Deploys a number of VMs for one role under a subscription connection and then tracks them until
 * they finish. Execute resolves the connection, template and compute size, and checks the
 * subscription quota for the whole batch. It then picks free numbered VM names, builds one config
 * input per instance, submits them together and returns a wait result holding each deployment's
 * id, config id and name. GetAsyncResult takes that state back as JSON, reloads each VM config
 * from the repository and reports error, wait or success. Both methods read the settable
 * properties, so these must be filled before either is called.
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
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    /// <summary>
    /// Operation whose inputs arrive as settable string and int properties; the two nested classes
    /// define the state passed from Execute to GetAsyncResult.
    /// </summary>
    public class VmRoleDeployOperationBase : VConnectOperation
    {
        /// <summary>
        /// Subscription Id
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Optional: ResourceGroupName
        /// </summary>
        public string ResourceGroupName { get; set; }
        
        /// <summary>
        /// Connection Type
        /// </summary>
        public string ConnectionType { get; set; }

        /// <summary>
        /// Optional: Connection name
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Vm Template Name
        /// </summary>
        public string VmTemplateName { get; set; }

        /// <summary>
        /// Vm Compute Instance Size Name
        /// </summary>
        public string ComputeInstanceSize { get; set; }

        /// <summary>
        /// Role Name
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// Instance Count
        /// </summary>
        public int InstanceCount { get; set; }

        /// <summary>
        /// Text placed between RoleName and the numeric index in generated VM names; when null,
        /// Execute uses "-", so role "web" yields "web-0", "web-1" and so on.
        /// </summary>
        public string VmNameIndexSeperator { get; set; }

        public VmRoleDeployOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        /// <summary>
        /// Returns a completed-with-error result at the first failed check: connection type,
        /// connection, template, instance size, quota or name range. CreateVmDeployments is called
        /// only after every instance has a name and a config input, so nothing is submitted from
        /// here before all inputs are built.
        /// </summary>
        public override OperationResult Execute()
        {
            OperationResult result;

            ConnectionTypeEnum connectionType;
            // Enum.TryParse is case-sensitive here and also accepts a numeric string, even one
            // that no enum member has as its value.
            if (!Enum.TryParse(this.ConnectionType, out connectionType))
            {
                return OperationResult.GetCompletedWithError(string.Format(VConnectResources.InvalidConnectionType, this.ConnectionType)); 
            }

            var createVmConfigInput = new List<CreateVMConfigInput>();

            // The repository is disposed when the block ends, including on the early returns
            // inside it.
            using (var repository = base.RepositoryFactory.Create())
            {
                // Get the connection
                ISubscriptionConnectionsData connection = GetConnection(repository, connectionType);
                if (connection == null)
                {
                    result = OperationResult.GetCompletedWithError(String.Format(VConnectResources.NoSubscriptionConnectionFound, this.SubscriptionId, this.ConnectionName, this.ConnectionType)); 
                    return result; 
                }

                // Get everything needed to deploy a vm: connection id, vm template, vm compute instance type
                ITenantVirtualMachineManager vmController = ConnectionManager.GetTenantVMController((IVConnectRepositoryFactory)this.RepositoryFactory, connection.ConnectionId);
                // The options list the templates and compute instances offered to this user on
                // this connection; both lookups below search only these.
                var createvmOptions = vmController.GetCreateVMOptions(this.SubscriptionId, this.UserName, connection);

                var vmDef = this.GetVMTemplateDef(createvmOptions.TemplateDefs);
                if (vmDef == null)
                {
                    result = OperationResult.GetCompletedWithError(String.Format(VConnectResources.TemplateNotFoundInSubscriptonConnection, this.SubscriptionId, this.ConnectionName, this.ConnectionType, this.VmTemplateName));
                    return result;
                }

                var instance = this.GetComputeInstance(createvmOptions);
                if (instance == null)
                {
                    result = OperationResult.GetCompletedWithError(String.Format(VConnectResources.VMInstanceSizeNotFoundForSubscriptonConnection, this.SubscriptionId, this.ConnectionName, this.ConnectionType, this.ComputeInstanceSize));
                    return result;
                }

                // Validate Subscripton Quota 
                var totalCpu = instance.CPUCores*this.InstanceCount;
                var totalMemory = instance.MemoryMB * this.InstanceCount;
                var totalStorageSize = vmDef.TotalHardDiskSizeGB * this.InstanceCount;

                string message;
                if (!repository.GetSubscriptionQuotaUsageInfo(this.SubscriptionId).IsWithinLimits(totalCpu, totalMemory, this.InstanceCount, totalStorageSize, out message))
                {
                    result = OperationResult.GetCompletedWithError(string.Format(VConnectResources.NotEnoughQuotaToCreateTheVm, message));
                    return result;
                }
                // attempts grows on every try, whether the name is taken or free, so names within
                // one batch never repeat even though none of them exists yet when the next one is
                // checked.
                int attempts = 0;
                var instanceNo = 0;
                string vmName;
                var vmNameIndexSeperator = this.VmNameIndexSeperator ?? "-";
                // Trace with role "web": if web-0 is in use and web-1 is free, the first VM gets
                // web-1 and the second try starts at web-2. An InstanceCount of zero or less skips
                // the loop and submits an empty list.
                while (instanceNo < this.InstanceCount)
                {
                    
                    vmName = RoleName + vmNameIndexSeperator + attempts++;

                    // check whether this name is already in use
                    var validateOptions = new ValidateVMNameInput
                    {
                        SubscriptionId = this.SubscriptionId,
                        VMName = vmName,
                        ConnectionId = connection.ConnectionId
                    };

                    if (vmController.IsVMNameInUse(validateOptions))
                    {                        
                        // Checked only after a taken name, so the run fails at the first taken
                        // name whose index is 10000 or more.
                        if (attempts > 10000)
                        {
                            result = OperationResult.GetCompletedWithError(VConnectResources.NoAvailableVmNameForTheCurrentRange);
                            return result;
                        }
                        continue;
                    }
                    
                    // If we got so far: everything is ready to create a VM; templateName is available; as well as Subscription and Connection info.
                    // Next step is put together CreateVMConfigInput structure 
                    var templateParamValues = this.GenerateParamValues(vmDef);

                    var input = new CreateVMConfigInput
                    {
                        VMName = vmName,
                        ConnectionType = connectionType,
                        ConnectionId = connection.ConnectionId,
                        VMTemplateId = vmDef.VMTemplateId,
                        ComputeInstanceId = instance.Id,
                        TemplateParamValues = templateParamValues,
                        ResourceGroupName = this.ResourceGroupName
                    };

                    createVmConfigInput.Add(input);

                    instanceNo++;

                }
                // Now deploying
                ICollection<IDeploymentData> deploymentIds = vmController.CreateVmDeployments(this.SubscriptionId, this.UserName, createVmConfigInput);

                var deploymentAsyncData = new VmRoleDeploymentOpAsyncData();

                foreach (var deploymentData in deploymentIds)
                {
                    var deploymentIdAsyncData = new VmRoleInstanceDeploymentInfo
                    {
                        VmName = deploymentData.ResourceName,
                        DeploymentId = deploymentData.DeploymentId,
                        VmConfigId = Int32.Parse(deploymentData.ResourceId)
                    };
                    deploymentAsyncData.RoleVmInstanceDeployments.Add(deploymentIdAsyncData);
                }
                
                // GetAsyncResult reads the same VmRoleDeploymentOpAsyncData type back from its
                // asyncState JSON.
                result = OperationResult.GetWaitForAsyc(VConnectResources.WaitingForTheVMToBeDeployed, deploymentAsyncData);
            }
            return result;
        }

        /// <summary>
        /// With no ConnectionName, the first connection of the type for the subscription is taken,
        /// in whatever order the repository returns them; with a name, that named connection is
        /// looked up. Returns null when nothing is found, which Execute turns into an error.
        /// </summary>
        private ISubscriptionConnectionsData GetConnection(IVConnectOpsProviderRepository repository, ConnectionTypeEnum connectionType)
        {
            ISubscriptionConnectionsData connection = null;
            // get connection Id.
            if (string.IsNullOrEmpty(this.ConnectionName))
            {
                connection = repository.GetSubscriptionConnectionInfos(this.SubscriptionId, connectionType).FirstOrDefault();
            }
            else
            {
                connection = repository.GetSubscriptionConnectionInfo(this.SubscriptionId, connectionType, this.ConnectionName);
            }
            return connection;
        }

        /// <summary>
        /// Walks the deployments in stored order and stops at the first one that decides the
        /// result. A deleted or errored VM ends the operation with an error. The first VM not yet
        /// created returns a wait result carrying the same parsed state, so the check can repeat.
        /// Success comes only when every config is in the Created state; an empty deployment list
        /// also yields success.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            OperationResult result;
            var parsedAsyncData = JsonConvert.DeserializeObject<VmRoleDeploymentOpAsyncData>(asyncState);

            using (var repository = base.RepositoryFactory.Create())
            {
                foreach (var vmdeployment in parsedAsyncData.RoleVmInstanceDeployments)
                {
                    IVMConfigData vmConfig = repository.GetVMConfig(this.SubscriptionId, vmdeployment.VmConfigId);

                    // The list is created per deployment, so a wait message names only the first
                    // unfinished VM.
                    var inProgressInstances = new List<string>();
                    
                    // Any state other than Deleted, Error and Created counts as still in progress.
                    switch (vmConfig.CurrentState)
                    {
                        case ResourceConfigState.Deleted:
                            result = OperationResult.GetCompletedWithError(String.Format(VConnectResources.VMDeploymentCanNotBeCompletedBecauseTheVmIsDeleted, vmConfig.VMName, vmConfig.Id, vmConfig.CurrentState));
                            return result;
                        case ResourceConfigState.Error:
                            result = OperationResult.GetCompletedWithError(String.Format(VConnectResources.VMDeploymentCanNotBeCompletedBecauseVmStatusIsInError, vmConfig.VMName, vmConfig.Id, vmConfig.CurrentState, vmConfig.LastOperationMessage));
                            return result;
                        case ResourceConfigState.Created:
                            // Checking next item
                            break;
                        default:
                            inProgressInstances.Add(String.Format(VConnectResources.WaitingForVmStatus, vmConfig.VMName, vmConfig.Id));
                            break;
                    }

                    if (inProgressInstances.Count > 0)
                    {
                        result = OperationResult.GetWaitForAsyc(String.Format(VConnectResources.VmsStillRunning, string.Join(",",inProgressInstances)), parsedAsyncData);
                        return result;
                    }
                }
            }

            result = OperationResult.GetSuccess(VConnectResources.VMDeploymentCompletedSuccesfully);

            return result;
        }
        
        /// <summary>
        /// Walks the template's sections, categories and parameters. For each configurable
        /// parameter not yet added, it copies the value from InputParameters by name; if a name
        /// repeats across categories, only the first definition's type is used. Required parameters
        /// without input are gathered and reported together by label in one exception, while
        /// optional ones without input are left out. The collected values then pass
        /// CheckInputParamsForSafePowerShellUse before being returned.
        /// </summary>
        private ParameterValues GenerateParamValues(VMTemplateDef templateDef)
        {
            var paramValues = new ParameterValues();

            var template = templateDef.TemplateParamDefExpress;

            var unSpecifiedParameters = new List<Parameter>();

            foreach (var section in template.Sections)
            {
                foreach (var category in section.Categories)
                {
                    foreach( var parameter in category.Parameters)
                    {
                        if (parameter.IsConfigurable && !paramValues.Values.Any(x => x.Name == parameter.Name))
                        {
                            if (this.InputParameters.ContainsKey(parameter.Name))
                            {
                                paramValues.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = parameter.Name, Type = parameter.Type, Value = this.InputParameters[parameter.Name] });
                            }
                            else if (parameter.Validation != null && parameter.Validation.Required)
                            {
                                unSpecifiedParameters.Add(parameter);
                            }
                        }
                    }
                }
            }

            if (unSpecifiedParameters.Count > 0)
            {
                var unspecifiedParams = String.Join(",", unSpecifiedParameters.Select(x => x.Label));
                throw new Exception(String.Format(VConnectResources.ParameterNotSupplied, unspecifiedParams));
            }

            CheckInputParamsForSafePowerShellUse(paramValues);
            return paramValues;
        }

        /// <summary>
        /// Tries three case-insensitive passes over the same list: exact name, then names starting
        /// with ComputeInstanceSize, then names ending with it. With "Medium", an instance named
        /// "Medium" wins over "MediumHighMemory". If only "MediumHighMemory" and "ExtraMedium"
        /// exist, the prefix pass picks "MediumHighMemory". Within a pass, list order decides.
        /// </summary>
        private ComputeInstanceOut GetComputeInstance(CreateVMOptions createVMOptions)
        {
            ComputeInstanceOut instance = createVMOptions.ComputeInstances.FirstOrDefault(IsExactMatchComputeInstance);
            if (instance == null)
            {
                instance = createVMOptions.ComputeInstances.FirstOrDefault(IsPrefixMatchComputeInstance);
            }

            if (instance == null)
            {
                instance = createVMOptions.ComputeInstances.FirstOrDefault(IsSuffixMatchComputeInstance);
            }
            return instance;
        }

        /// <summary>
        /// A numeric VmTemplateName is first tried as a template id. If no template has that id, or
        /// the text is not a number, it is matched by name. So "42" finds template id 42 when
        /// present, otherwise a template named, starting with or ending in "42".
        /// </summary>
        private VMTemplateDef GetVMTemplateDef(List<VMTemplateDef> templateDefs)
        {
            int templateId = 0;
            VMTemplateDef templateDef = null;
            if (Int32.TryParse(this.VmTemplateName, out templateId))
            {
                templateDef = GetTemplateWithId(templateDefs, templateId);
            }

            return templateDef ?? GetTemplateWithName(templateDefs, this.VmTemplateName);
        }

        private VMTemplateDef GetTemplateWithId(List<VMTemplateDef> templateDefs, int templateId)
        {
            return templateDefs.FirstOrDefault(x => x.VMTemplateId == templateId);
        }
        
        private static VMTemplateDef GetTemplateWithName(List<VMTemplateDef> templateDefs, string templateName)
        {
            // Uses the same exact, prefix, suffix order as the compute instance lookup,
            // case-insensitive, with the first match in list order taken in each pass.
            var templateDef = templateDefs.FirstOrDefault(x => x.Name.Equals(templateName, StringComparison.InvariantCultureIgnoreCase));
            if (templateDef == null)
            {
                templateDef = templateDefs.FirstOrDefault(x => x.Name.StartsWith(templateName, StringComparison.InvariantCultureIgnoreCase));
            }

            if (templateDef == null)
            {
                templateDef = templateDefs.FirstOrDefault(x => x.Name.EndsWith(templateName, StringComparison.InvariantCultureIgnoreCase));
            }
            return templateDef;
        }

        /// <summary>
        /// Validate input parameters 
        /// </summary>
        protected virtual void CheckInputParamsForSafePowerShellUse(ParameterValues paramValues)
        {
            // A null set is accepted and nothing is checked; the method is virtual, so a derived
            // operation can replace the check.
            if (paramValues == null)
            {
                return;
            }

            foreach (var value in paramValues.Values)
            {
                // Each value is passed to InputTextSanitizer together with its parameter name
                // before GenerateParamValues returns the set for the VM inputs.
                InputTextSanitizer.Validate(value.Value, value.Name);
            }
        }

        private bool IsExactMatchComputeInstance(ComputeInstanceOut instance)
        {
            return instance.Name.Equals(this.ComputeInstanceSize, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsPrefixMatchComputeInstance(ComputeInstanceOut instance)
        {
            return instance.Name.StartsWith(this.ComputeInstanceSize, StringComparison.InvariantCultureIgnoreCase);
        }
        
        private bool IsSuffixMatchComputeInstance(ComputeInstanceOut instance)
        {
            return instance.Name.EndsWith(this.ComputeInstanceSize, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Async state for the whole batch, with one entry per submitted deployment. The
        /// constructor starts the list empty so Execute can add to it, and the public get/set
        /// property lets Json.NET rebuild it in GetAsyncResult.
        /// </summary>
        public class VmRoleDeploymentOpAsyncData
        {
            private List<VmRoleInstanceDeploymentInfo> _roleVmInstanceDeployments;

            public VmRoleDeploymentOpAsyncData()
            {
                this.RoleVmInstanceDeployments = new List<VmRoleInstanceDeploymentInfo>();
            }

            public List<VmRoleInstanceDeploymentInfo> RoleVmInstanceDeployments
            {
                get { return _roleVmInstanceDeployments; }
                set { _roleVmInstanceDeployments = value; }
            }
        }

        /// <summary>
        /// One submitted VM: its deployment id, the numeric config id that GetAsyncResult uses to
        /// poll its state, and its name.
        /// </summary>
        public class VmRoleInstanceDeploymentInfo
        {
            private long _deploymentId;
            private int _vmConfigId;
            private string _vmName;
            

            public long DeploymentId
            {
                get { return _deploymentId; }
                set { _deploymentId = value; }
            }

            public int VmConfigId
            {
                get { return _vmConfigId; }
                set { _vmConfigId = value; }
            }
            
            public string VmName
            {
                get { return _vmName; }
                set { _vmName = value; }
            }
        }
    }
}
