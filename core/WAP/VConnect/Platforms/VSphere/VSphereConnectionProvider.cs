/*
 * Manages vSphere virtual machines for both admin and tenant callers. Each call records a call
 * log, checks permissions, licenses or quotas, stores VM configuration rows, then either acts at
 * once or adds deployment records for a separate operations engine to run. Each public method
 * opens its own repository from the injected factory. Most of the work is handed to a
 * VirtualMachinesService or VSphereOperationsService, which is built fresh on every property read
 * with the same factory and admin flag, so no state carries between calls. VM creation is split
 * into two steps: CreateVmConfig stores the configuration in one context, then OnCreateVM adds the
 * deployment in a second context. The admin overloads pass the fixed user name "administrator",
 * and several interface members throw NotImplementedException.
 */
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.Operations.Persistence.Sql;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.VMware.VimClient;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using SelbeLix.WAP.VConnect.VMWare.Operations.Operations;
using SelbeLix.WAP.VConnect.VMWare.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using SelbeLix.WAP.VConnect.VMWare.Operations;
using SelbeLix.WAP.VConnect.VMWare.Operations.CodedOperationTemplates;

namespace SelbeLix.WAP.VConnect.Platforms.VSphere
{
    public class VSphereConnectionProvider : IAdminVirtualMachineManager, ITenantVirtualMachineManager
    {
        /// <summary>
        /// Read once for the whole process. When true, ExecuteVMCustomCommandAsScript writes the
        /// fully processed script text to the event log before running it.
        /// </summary>
        private static readonly bool IsLogScript = Utils.IsLogScript;

        /// <summary>
        /// Only these statuses allow the queued (non-forced) delete in EnqueueDeleteVMTemplate. Any
        /// other status, for example VMCreationInProgress, makes it throw "Delete operation not
        /// allowed in current state". Forced admin deletes never check this list.
        /// </summary>
        private static readonly List<ResourceConfigOperationStatus> ValidVmConfigOperationStatusesForDeletion = new List<ResourceConfigOperationStatus>
        {
            ResourceConfigOperationStatus.VMCreationFailed,
            ResourceConfigOperationStatus.VMCreationCompleted,
            ResourceConfigOperationStatus.DeleteFailed,
            ResourceConfigOperationStatus.ReconfigureVMFailed
        };

        /// <summary>
        /// Set once by the constructor. When false, tenant permission checks run and forced deletes
        /// are refused. It also changes how GetVirtualMachineDetails finds a VM, and it is passed
        /// to every service this class builds.
        /// </summary>
        protected bool IsAdmin { get; set; }

        private readonly IVConnectRepositoryFactory _vConnectRepositoryFactory;
        
        /// <summary>
        /// A new service is built on every read, so two reads in one method give two separate
        /// instances that share nothing but the factory and the admin flag.
        /// </summary>
        public IVirtualMachinesService VMService
        {
            get
            {
                return new VirtualMachinesService(_vConnectRepositoryFactory, IsAdmin);
            }
        }

        protected VSphereOperationsService VMOperationsService
        {
            get
            {
                return new VSphereOperationsService(_vConnectRepositoryFactory, IsAdmin);
            }
        }

        public VSphereConnectionProvider(IVConnectRepositoryFactory vConnectRepositoryFactory, bool isAdmin)
        {
            this._vConnectRepositoryFactory = vConnectRepositoryFactory;
            IsAdmin = isAdmin;
        }

        #region Edited from the use of ApiService
        /// <summary>
        /// Works in two phases. Inside one context it logs the call, sanitizes the template
        /// parameters, fixes the final VM name and stores the config. That context is disposed
        /// before OnCreateVM opens a new one to add and save the deployment.
        /// </summary>
        public IVMConfigData CreateVmConfig(string subscriptionId,
            string userName,
            CreateVMConfigInput input,
            string operationsTemplateJson = null)
        {
            IVMConfigData vmConfig;
            using (var context = _vConnectRepositoryFactory.Create())
            {
                ICallLogData logData = new CallLogsRepository((VConnectDataContext)context).AddCallLog(subscriptionId, userName, "CreateVM", input.VMName);
                // The input object is changed in place: its parameter values and VMName are
                // replaced. The name step and the config step therefore see the sanitized values,
                // and so does the caller afterwards.
                input.TemplateParamValues = GetTemplateParamValues(context, input);
                input.VMName = VMService.FinalizeAndGetVMName(subscriptionId, input, context);
                vmConfig = CreateVmConfig(context, subscriptionId, input, userName);

                // In demo mode only the returned object is marked Created and no deployment is
                // added, so nothing is ever provisioned.
                if (Utils.IsDemoMode)
                {
                    vmConfig.CurrentState = ResourceConfigState.Created;
                    return vmConfig;          
                }
            }

            // This runs outside the using block, so the deployment is written through a fresh
            // context and not the one that created the config.
            return OnCreateVM(userName, vmConfig, operationsTemplateJson);
        }

        /// <summary>
        /// Only the method groups for config creation and deployment insertion are handed over. The
        /// service loops over the inputs and decides when each delegate runs.
        /// </summary>
        public ICollection<IDeploymentData> CreateVmDeployments(
            string subscriptionId, 
            string userName,
            ICollection<CreateVMConfigInput> inputs)
        {
            var funcParams = new CreateVmDeploymentsParams(subscriptionId, userName, inputs, CreateVmConfig, AddVmDeployment);
            return VMService.CreateVmDeployments(funcParams);                
        }

        /// <summary>
        /// Same pattern as VM deployments: the service drives the loop and calls back into
        /// CreateResourceConfig and AddVirtualNetworkDeployment for each network input.
        /// </summary>
        public ICollection<IDeploymentData> CreateNetworkDeployments(
            string subscriptionId,
            string userName,
            long resourceTemplateId,
            ICollection<NetworkInput> inputs)
        {
            var funcParams = new CreateNetworkDeploymentParams(subscriptionId, userName, inputs, resourceTemplateId, CreateResourceConfig, AddVirtualNetworkDeployment);
            return VMService.CreateNetworkDeployments(funcParams);
        }

        /// <summary>
        /// Loads the VM template definition and its parameter spec, then merges and sanitizes the
        /// caller's values against them. VMTemplateId.Value throws InvalidOperationException when
        /// the input has no template id.
        /// </summary>
        public ParameterValues GetTemplateParamValues(IVConnectRepository context, CreateVMConfigInput input)
        {
            var vmTemplateDef = context.GetVMTemplateDef(input.VMTemplateId.Value);
            var templateParamSpec = context.GetVMTemplateParamSpec(
                vmTemplateDef.VMTemplateId);
            return ParamDefHelper.GetSanitizedParamValues(vmTemplateDef, input.TemplateParamValues, templateParamSpec,
                false);
        }

        /// <summary>
        /// A non-empty operationsTemplateJson is used as the template body itself. Otherwise the
        /// connection's operation templates directory is looked up, and AddVmDeployment picks the
        /// fixed create-template file inside it. Either way a single SaveChanges stores the new
        /// deployment.
        /// </summary>
        public IVMConfigData OnCreateVM(string userName, IVMConfigData vmConfig, string operationsTemplateJson = null)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                if (!string.IsNullOrEmpty(operationsTemplateJson))
                {
                    // One repository serves both roles. The cast throws InvalidCastException if
                    // the repository does not also implement the operations context.
                    AddVmDeployment(userName, vmConfig, operationsTemplateJson, true, context, (IOperationsDBContext)context);
                }
                else
                {
                    var opTemplate = context.GetOperationTemplatesDir(vmConfig.ConnectionId, vmConfig.ConnectionType);
                    AddVmDeployment(userName, vmConfig, opTemplate, false, context, (IOperationsDBContext)context);
                }

                context.SaveChanges();

                return vmConfig;
            }
        }

        private IResourceConfigData CreateResourceConfig(string subscriptionId, NetworkInput input, string userName, IVConnectRepositoryFactory repositoryFactory)
        {
            return VMService.CreateResourceConfig(subscriptionId, input, userName, repositoryFactory);
        }

        private IVMConfigData CreateVmConfig(IVConnectRepository context, string subscriptionId, CreateVMConfigInput input, string currentUserName)
        {
            return VMService.CreateVMConfig(subscriptionId, input, currentUserName, context);
        }

        /// <summary>
        /// Static so it can be passed as a delegate. It builds a DeployVMTemplate from the stored
        /// config, turns its output into a DeploymentData row and adds that row to the set. It does
        /// not save, so every caller must call SaveChanges afterwards.
        /// </summary>
        private static IDeploymentData AddVmDeployment(string userName, IVMConfigData vmConfig, string opTemplate, bool isOperationsTemplateJson,
        IVConnectRepository vconnectRepository, IOperationsDBContext operationsDbContext)
        {
            // Read from the repository on each call, so a change to the per-tenant resource pool
            // setting affects the next deployment.
            var isCreateResourcePoolPerTenant = vconnectRepository.IsCreateResourcePoolPerTenant();
            DeployVMTemplate template;
            // The flag picks the constructor shape. With true, opTemplate is the JSON text. With
            // false, it is a directory combined with the standard-alone create template file name.
            if (isOperationsTemplateJson)
            {
                // VMTemplateId.Value throws if the stored config has no template id.
                template = new DeployVMTemplate(vmConfig.VMName, vmConfig.VMTemplateId.Value,  vmConfig.ConnectionId, vmConfig.Id, 
                    vmConfig.SubscriptionId, userName, isCreateResourcePoolPerTenant, opTemplate, true);
            }
            else
            {
                template = new DeployVMTemplate(vmConfig.VMName,
                    vmConfig.VMTemplateId.Value, 
                    vmConfig.ConnectionId,
                    vmConfig.Id, 
                    vmConfig.SubscriptionId, 
                    userName,
                    isCreateResourcePoolPerTenant,
                    opTemplate, "VCenterStandAloneVMCreateTemplate.json");
            }
            var deploymentData = new DeploymentData(template.GetDeploymentData());
            return operationsDbContext.Deployments.Add(deploymentData);
        }

        /// <summary>
        /// Builds a network deployment from the resource config and the fixed network-create
        /// template file, then adds it to the set without saving; the caller is responsible for
        /// SaveChanges.
        /// </summary>
        private static IDeploymentData AddVirtualNetworkDeployment(string userName, IResourceConfigData resourceConfig,
            string opTemplate, bool isOperationsTemplateJson, IOperationsDBContext operationsDbContext, int networkTemplateId,
            long resourceTemplateId, IResourceTemplateData networkResourceTemplateData = null, IVSphereVMTemplateDefData templateDef = null)
        {
            var template = new DeployVMWareNetworkTemplate(resourceConfig.ResourceName, resourceConfig.Id, networkTemplateId,
                resourceConfig.ConnectionId, resourceTemplateId, resourceConfig.SubscriptionId, userName, opTemplate, "VCenterVirtualNetworkCreateTemplate.json");
            var deploymentData = new DeploymentData(template.GetDeploymentData());
            return operationsDbContext.Deployments.Add(deploymentData);
        }

        public bool IsVMNameInUse(ValidateVMNameInput input)
        {
            return VMService.IsVMNameInUse(input);
        }

        /// <summary>
        /// The service result is computed before the using block disposes the context.
        /// </summary>
        public VMNameValidationOut PreValidateVMName(ValidateVMNameInput input)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                return VMService.PreValidateVMName(input, context);
            }
        }

        /// <summary>
        /// Uses a different call-log operation name when only the resource group changes. The
        /// update runs synchronously while the context is still open, and its result is wrapped in
        /// an already completed Task.
        /// </summary>
        public Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId, string userName, UpdateVMConfigInput input)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                string operationName = input.IsUpdateResourceGroupOnly ? "ChangeVMResouceGroup" : "ReconfigureVM";
                ICallLogData logData = new CallLogsRepository((VConnectDataContext)context).AddCallLog(subscriptionId, userName, operationName, input.NewVMName);
                return Task.FromResult(VMService.UpdateVMConfig(subscriptionId, input, logData));
            }
        }

        /// <summary>
        /// Logs the call and checks tenant permission. Then it either force-deletes (admin only) or
        /// queues a delete deployment, and finally clears the subscription's VM config cache. Any
        /// exception is logged as a second call-log entry and thrown again as an operation error.
        /// </summary>
        public void DeleteVMConfig(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                string operationName = input.IsForceDelete ? "ForceDeleteVM" : "DeleteVM";
                // The lookup is limited to the caller's subscription, so an id from another
                // subscription matches nothing.
                var vmConfig = context.VMConfigDatas
                    .FirstOrDefault(v => v.SubscriptionId == subscriptionId && v.Id == input.VmConfigDataId);
                var callLog = new CallLogsRepository((VConnectDataContext)context);
                // The call log is written before the permission check, so refused attempts are
                // still recorded.
                callLog.AddCallLog(subscriptionId, userName, operationName, vmConfig.VMName);
                try
                {
                    if (!IsAdmin)
                    {
                        // Check permission
                        SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "DeleteVM");
                    }

                    if (Utils.IsDemoMode)
                    {
                        return;
                    }

                    // A force request from a tenant is not rejected. Because IsAdmin is false it
                    // takes the normal queued path instead.
                    if (input.IsForceDelete && IsAdmin)
                    {
                        CommonVirtualMachineService.ForceDeleteVm(subscriptionId, input, context, userName);
                        // After the forced cleanup, the VM is looked for on the platform. A direct
                        // delete call is made only when it is actually found there.
                        if (IsVmFoundInLocation(context, vmConfig))
                        {
                            DeleteVMOp.CallDeleteVm(_vConnectRepositoryFactory, context, vmConfig, userName);
                        }    
                    }  
                    else
                    {
                        EnqueueDeleteVMTemplate(subscriptionId, input, context, userName);
                    }                            

                    // Runs after either delete path, but not in demo mode and not when an
                    // exception was thrown.
                    SubscriptionConfigUpdater.InvalidateVMConfigCache(subscriptionId);
                }
                catch (Exception ex)
                {
                    callLog.AddCallLog(subscriptionId, userName, operationName, vmConfig.VMName,
                        string.Format("Operation resulted in error. {0}", ex.Message), isError: true);
                    // Every failure, including permission errors, reaches the caller as
                    // SelbeLixOpError with only the message kept.
                    throw new SelbeLixOpError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Works out the VM's resource pool and folder from its config and subscription, then asks
        /// a platform client whether a VM with that name exists. With no folder it searches the
        /// resource pool under the connection's datacenter and cluster; otherwise it searches the
        /// folder under the root path.
        /// </summary>
        private bool IsVmFoundInLocation(IVConnectRepository context, IVMConfigData data)
        {
            IVSphereConnectionData connection = context.GetVSphereConnection(data.ConnectionId);
            ISubscriptionData subscription = context.GetSubscriptionData(data.SubscriptionId);
            VMwareVMLocation vmLocation = new VMwareVMLocation(data, subscription);
            ICAVimClient vimClient = CAVimClientFactory.GetClient(new VSphereConnectionInfo(connection), false, true, null, vmLocation.ResourcePoolName, vmLocation.FolderName, vmLocation.RootFolderPath, false);
            CAVimClientResult clientResult;
            if (string.IsNullOrEmpty(vmLocation.FolderName)) clientResult = vimClient.IsVMPresentInRP(connection.Datacenter, connection.Cluster, vmLocation.ResourcePoolName, data.VMName);
            else clientResult = vimClient.IsVMPresentInFolder(connection.Datacenter, vmLocation.FolderName, vmLocation.RootFolderPath, data.VMName);
            // A failed client call counts as "not found", so DeleteVMConfig skips the direct
            // delete. Result is unboxed to bool, which throws if it holds anything else.
            return clientResult.IsSuccess && (bool)clientResult.Result;
        }

        public string DownloadRDP(string subscriptionId, string userName, DownloadRDPInput input)
        {
            return VMOperationsService.DownloadRDP(subscriptionId, userName, input);
        }

        public string DownloadConsoleConnect(string subscriptionId, string userName, VMOperationInput input)
        {
            throw new NotImplementedException();
        }

        public string DownloadAwsKeyPair(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            throw new NotImplementedException();
        }

        public string GetAwsWindowsVMPassword(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the command's script synchronously against the VM and returns its output. The
        /// config and VM details are loaded before the try block, so a failure there skips the
        /// call-log error update and is thrown as it is. Failures inside the try mark the call log
        /// as an error and are thrown again as an operation error.
        /// </summary>
        public CustomCommandResultOut ExecuteVMCustomCommandAsScript(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                var callLog = new CallLogsRepository((VConnectDataContext)context);
                ICallLogData logData = callLog.AddCallLog(subscriptionId, userName, customCommand.DisplayName, input.VMName);

                IVMConfigData vmConfigData = context.GetVMConfig(subscriptionId, input.VMConfigId);
                // For admins this finds the VM by id alone; for tenants it is limited to the given
                // subscription. A mismatch throws UnauthorizedAccessException.
                var vmDetails = GetVirtualMachineDetails(context, input.VMConfigId, IsAdmin, subscriptionId);
                var connection = vmDetails.Connection;

                var finalizedParamValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(input, customCommand.ParamDefJson, customCommand.IsEncrypted);

                try
                {
                    // Checks the requested parameter values against the subscription quota before
                    // anything runs. A quota error lands in the catch and is logged.
                    new SubscriptionQuotaUpdater(context).CheckQuota(
                        subscriptionId,
                        finalizedParamValues,
                        customCommand.DisplayName,
                        IsAdmin, input.VMConfigId);

                    var scriptsFolder = context.GetAdditionalSettings().ScriptsFolder;

                    ExecuteCustomCommand cmd = new ExecuteCustomCommand(
                        connection, 
                        vmDetails,
                        customCommand.ScriptPath, 
                        finalizedParamValues, 
                        scriptsFolder,
                        null
                        );
                    if (IsLogScript)
                    {
                        var processedScript = cmd.GetProcessedScript();
                        EventLogLogger.LogInfo("OnExecute_VMCustomCommand Script :\n{0}", processedScript);
                    }

                    // Runs the script through the shared provisioning helper and waits for its
                    // result, unlike the operation-template path, which only queues work.
                    var result = VMProvisionExtensions.ExecuteScriptOperation(
                        this._vConnectRepositoryFactory,
                        cmd);

                    var resultOut = new CustomCommandResultOut()
                    {
                        IsSuccess = result.IsSuccess,
                        Message = result.Message,
                        Result = result.Result,
                        ResultJson = result.ResultJson
                    };

                    // A failed result is turned into an exception, so the resultOut built above is
                    // only returned on success. The catch wraps it again, keeping the "Error
                    // executing the command" prefix in the final message.
                    if (!result.IsSuccess)
                    {
                        throw new SelbeLixOpError("Error executing the command: " + result.Message);
                    }
                    // Raw usage is updated only after a successful run. The helper receives the
                    // command id, so it can decide whether the command affects disks.
                    RawUsageHelper.UpdateRawUsageForDiskOperations(context, vmConfigData, customCommand.CommandId, finalizedParamValues);
                    return resultOut;
                }
                catch (Exception ex)
                {
                    callLog.UpdateCallLog(logData.TrackingId, true, ex.Message);

                    throw new SelbeLixOpError(ex.Message);
                }
            }

        }

        /// <summary>
        /// Queues the command as a deployment and returns at once with the new deployment id
        /// instead of running it. Disk commands get an extra raw-usage operation, and "Clone VM"
        /// first saves a new VM config and passes the chosen datastore to the template. No call log
        /// is written on this path.
        /// </summary>
        public CustomCommandResultOut ExecuteVMCustomCommandAsOperationTemplate(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                var finalizedParamValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(input, customCommand.ParamDefJson, customCommand.IsEncrypted);
                var vmConfigData = context.GetVMConfig(subscriptionId, input.VMConfigId);
                var vmDetails = GetVirtualMachineDetails(context, input.VMConfigId, IsAdmin, subscriptionId);
                // Takes the third colon-separated part of the unique id; for example, "a:b:c"
                // gives "c". An id with fewer than three parts throws IndexOutOfRangeException,
                // and an empty id gives null.
                string vmUniqueId = string.IsNullOrEmpty(vmDetails.VMUniqueId) ? null : vmDetails.VMUniqueId.Split(':')[2];
                string vmConfigDataId = null;
                string dataStoreName = null;
                    
                // The quota is checked before any row is written, so an over-quota request leaves
                // no clone config or deployment behind.
                new SubscriptionQuotaUpdater(context).CheckQuota(
                        subscriptionId,
                        finalizedParamValues,
                        customCommand.DisplayName,
                        IsAdmin, input.VMConfigId);
                // Matching is exact and case-sensitive on the display name. A command renamed even
                // slightly no longer gets the raw-usage step or the clone handling.
                bool isDiskCommand = new [] {"Add Disk", "Expand Disk", "Delete Disk" }.Contains(customCommand.DisplayName);
                bool isVMCloneCommand = customCommand.DisplayName == "Clone VM";


                var scriptsFolder = context.GetAdditionalSettings().ScriptsFolder;
                var folder = context.GetDefaultResourceGroup(subscriptionId);
                string operationTemplatesDir = context.GetOperationTemplatesDir(customCommand.ConnectionId, Public.Contracts.ConnectionTypeEnum.VSphere);
                string resourceCommandScriptPath = customCommand.ScriptPath;

                // Secure string values are protected in place before the values are stored in the
                // template, which is why the template is built with isSecureParamsEncrypted set to
                // true.
                if (finalizedParamValues != null && finalizedParamValues.Values != null)
                {
                    foreach (var paramValue in finalizedParamValues.Values)
                    {
                        if (paramValue.Type == "SecureString" && !string.IsNullOrEmpty(paramValue.Value))
                        {
                            paramValue.Value = DataProtector.Protect(paramValue.Value, "ResourceCommandsProtectKey");
                        }
                    }
                }                  

                var ops = new List<OperationTemplateItem>();

                // A single attempt is allowed for the script operation; the parameters below tell
                // the operations provider which subscription, connection and command to run.
                var runScriptOp = new OperationTemplateItem()
                {
                    Name = "ResourceCommandScriptOp",
                    Desc = customCommand.DisplayName,
                    Label = customCommand.DisplayName,
                    MaxRetryAttempts = 1,
                    Type = OperationTemplateItemType.OperationTemplateParam,
                    Provider = "VConnectOperationsProvider",

                };

                // NewVmName is looked up case-insensitively; if it is missing, FirstOrDefault
                // returns null and reading Value throws NullReferenceException. The datastore is
                // chosen using the source VM's total disk size. The clone's config row is saved in
                // its own context before the deployment exists, so it stays even if later steps
                // fail.
                if (isVMCloneCommand)
                {
                    string newVmName = finalizedParamValues.Values.FirstOrDefault(p => p.Name.Equals("NewVmName", StringComparison.OrdinalIgnoreCase)).Value.ToString();
                    
                    int vmDiskSizeGB = vmConfigData.GetCustomProperty("TotalHardDiskSizeGB").TryParseInt();
                    var connection = vmDetails.Connection;
                    dataStoreName = VCenterDataStoreHelper.GetDataStoreName(context, input.ParamValues, connection, vmConfigData, null, vmDiskSizeGB);  
                    vmConfigDataId = CreateVmConfigBeforeClone(vmConfigData, vmDetails, newVmName, userName, vmDiskSizeGB);
                }

                runScriptOp.Params.AddOrUpdate("SubscriptionId", subscriptionId);
                runScriptOp.Params.AddOrUpdate("PlatformConnectionId", customCommand.ConnectionId.ToString());
                runScriptOp.Params.AddOrUpdate("ConnectionType", customCommand.ConnectionType.ToString());
                runScriptOp.Params.AddOrUpdate("CommandId", customCommand.CommandId.ToString());
                runScriptOp.Params.AddOrUpdate("ScriptFileName", customCommand.ScriptPath);

                ops.Add(runScriptOp);
                // The usage update is added after the script operation, so it follows the disk
                // change in the operation order.
                if (isDiskCommand)
                {
                    var updateRawUsagesOp = new OperationTemplateItem()
                    {
                        Name = "UpdateRawUsagesOp",
                        Desc = customCommand.DisplayName,
                        Label = $"Raw Usages Update-{customCommand.DisplayName}",
                        MaxRetryAttempts = 1,
                        Type = OperationTemplateItemType.OperationTemplateParam,
                        Provider = "VConnectOperationsProvider",
                    };

                    updateRawUsagesOp.Params.AddOrUpdate("SubscriptionId", subscriptionId);
                    updateRawUsagesOp.Params.AddOrUpdate("PlatformConnectionId", customCommand.ConnectionId.ToString());
                    updateRawUsagesOp.Params.AddOrUpdate("VMConfigId", input.VMConfigId.ToString());

                    ops.Add(updateRawUsagesOp);
                }

                var template = new VCenterCustomCommandOperationTemplate(
                    subscriptionId: subscriptionId,
                    userId: userName,
                    platformConnectionId: customCommand.ConnectionId,
                    connectionType: customCommand.ConnectionType.ToString(),
                    deploymentName: customCommand.DisplayName,
                    vmName: vmConfigData.VMName,
                    vmConfigId: input.VMConfigId,
                    customCommandId: customCommand.CommandId,
                    paramsValues: finalizedParamValues,
                    isSecureParamsEncrypted: true,
                    operations: ops,
                    templatesSubLookupPath: operationTemplatesDir,
                    operationTemplateFileName: resourceCommandScriptPath,
                    vmId: vmUniqueId,
                    resourcePoolName: vmDetails.ResourcePoolName,
                    folderName: vmDetails.FolderName, 
                    rootFolderPath: vmDetails.RootFolderPath
                );
                // Every operation the template produced, not only the script operation, gets the
                // target datastore and the new config id.
                if (isVMCloneCommand)
                {
                    foreach (var operation in template.Operations)
                    {
                        operation.Params.Add("DataStoreName", dataStoreName); 
                        operation.Params.Add("NewVMConfigDataId", vmConfigDataId); 
                    }
                }

                var deploymentData = template.GetDeploymentData();

                // The deployment row is the only thing saved in this context; the engine picks it
                // up later.
                var dbDeploymentData = context.Deployments.Add(new DeploymentData(deploymentData));

                context.SaveChanges();

                // DeploymentId is read after SaveChanges, so the message shows the stored
                // deployment's id.
                var message = string.Format("Your request has been submitted successfully. You can check the progress in the Jobs Tab for Deployment with Id: {0}", dbDeploymentData.DeploymentId);

                return new CustomCommandResultOut { IsSuccess = true, Message = message, Result = null, ResultJson = null };                
            }
        }

        /// <summary>
        /// Runs all create checks for the clone in this order: tenant permission, feature license,
        /// global VM count, subscription quota, name in use, name format. It then inserts a new
        /// config row in the Configuring state with a creation-in-progress status and returns its
        /// id as text.
        /// </summary>
        string CreateVmConfigBeforeClone(
            IVMConfigData vmConfig, 
            VirtualMachineDetails vmDetails, 
            string newVmName,
            string userName,
            long vmDiskSizeGB
            )
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                if (!IsAdmin)
                {
                    // Check permission
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, vmConfig.SubscriptionId, "CreateNewVM");
                }

                // Counts every non-deleted vSphere VM config across all subscriptions. With 9 such
                // rows, the license is checked for 10.
                int vmCount = context.GetAllVMConfigs().Count(v=>v.CurrentState != ResourceConfigState.Deleted && v.ConnectionType == Public.Contracts.ConnectionTypeEnum.VSphere);

                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);
                VConnectLicenseManager.CheckVMCountQuota(vmCount + 1, "Core");

                // The clone keeps the source VM's compute instance, so the quota check uses the
                // source's CPU cores and memory plus one VM and the source's disk size.
                var computeInstance = context.GetComputeInstance(vmConfig.ComputeInstanceId);
                int computeCpu = computeInstance.CPUCores;
                long computeRamMb = computeInstance.MemoryMB;
               
                string errorMessage;

                var quotaUsage = context.GetSubscriptionQuotaUsage(vmConfig.SubscriptionId);
                if (!quotaUsage.IsWithinLimits(computeCpu, computeRamMb, 1, vmDiskSizeGB, out errorMessage))
                {
                    throw new SelbeLixOpError(string.Format("Cannot create new VM. {0}", errorMessage));
                }

                ValidateVMNameInput validateVmNameInput = new ValidateVMNameInput
                {
                    SubscriptionId = vmConfig.SubscriptionId,
                    ConnectionId = vmConfig.ConnectionId,
                    VMName = newVmName
                };
                if (IsVMNameInUse(validateVmNameInput))
                {
                    throw new SelbeLixOpError($"Cannot create new VM with this name, as it is already in use. Please try with a different VM Name");
                }
                if (!VMService.IsVMNameValid(validateVmNameInput))
                {
                    throw new SelbeLixOpError($"Cannot clone the VM, as the specified name does not satisfy the requirements(Only alphanumeric and hyphen allowed. Name should begin with an alphabet.)");
                }

                // Custom properties, resource group and compute instance are copied from the
                // source; the folder comes from the resolved VM details.
                var vMConfigData = new VMConfigData()
                {
                    VMName = newVmName,
                    ConnectionId = vmConfig.ConnectionId,
                    ConnectionType = vmConfig.ConnectionType,
                    SubscriptionId = vmConfig.SubscriptionId,
                    ComputeInstanceId = vmConfig.ComputeInstanceId,
                    CustomPropertiesString = vmConfig.CustomPropertiesString,
                    CreateTime = DateTime.UtcNow,
                    CurrentState = ResourceConfigState.Configuring,
                    DesiredState = ResourceConfigState.Created,
                    OperationStatus = ResourceConfigOperationStatus.VMCreationInProgress,
                    ResourceGroupId = vmConfig.ResourceGroupId,
                    UpdatedByUser = userName,
                    FolderName = vmDetails.FolderName,
                    LastOperationTime = DateTime.UtcNow,
                    LastOperationMessage = "Cloning of the VM started",
                    LastConfigUpdatedTime = DateTime.UtcNow
                };

                var repo = context.VMConfigDatas.Add(vMConfigData);

                context.SaveChanges();

                // Id is read after SaveChanges so the key written by the save is returned.
                return repo.Id.ToString();
            }
        }

        /// <summary>
        /// Admins find the VM by id alone with Single, which throws if there is no match, and take
        /// on that VM's subscription so the check below passes. Tenants search within their own
        /// subscription, and a config from another subscription raises UnauthorizedAccessException.
        /// </summary>
        private static VirtualMachineDetails GetVirtualMachineDetails(IVConnectRepository context, int vmConfigId, bool isAdmin, string subscriptionId)
        {
            IVMConfigData vmConfig;
            if (isAdmin)
            {
                vmConfig = context.VMConfigDatas.Single(v => v.Id == vmConfigId);
                subscriptionId = vmConfig.SubscriptionId;
            }
            else
            {
                vmConfig = context.GetVMConfig(subscriptionId, vmConfigId);
            }

            if (vmConfig.SubscriptionId != subscriptionId)
            {
                throw new UnauthorizedAccessException();
            }

            // Resource pool, folder and root folder path are worked out from the stored config,
            // not read from the platform.
            var vmDetailsHelper = VirtualMachineDetailsHelper.GetVMDetails(vmConfig);

            var connection = context.GetVSphereConnection(vmConfig.ConnectionId);

            return new VirtualMachineDetails
            {
                VMName = vmConfig.VMName,
                SubscriptionId = vmConfig.SubscriptionId,
                ResourcePoolName = vmDetailsHelper.ResourcePoolName,
                FolderName = vmDetailsHelper.FolderName,
                RootFolderPath = vmDetailsHelper.RootFolderPath,
                Connection = connection,
                VMUniqueId = vmConfig.UniqueId                
            };

        }

        public CreateVMOptions GetCreateVMOptions(string subscriptionId, string userName, ISubscriptionConnectionsData subConnection)
        {
            return VMService.GetCreateVMOptions(subscriptionId, subConnection);
        }
        

        public UpdateVMOptions GetUpdateVMOptions(string subscriptionId, int vmConfigId, string userName)
        {
            var computeInstances = VMService.GetComputeInstances();
            var resourceGroups = VMService.GetSubscriptionResourceGroups(subscriptionId);
            return new UpdateVMOptions { ComputeInstances = computeInstances, ResourceGroups = resourceGroups };
        }

        public void ResetVirtualMachineState(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            VMService.ResetVMConfigState(subscriptionId, input);
        }

        /// <summary>
        /// The service call runs synchronously; awaiting the completed Task only adapts it to the
        /// async signature.
        /// </summary>
        public async Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput vmOperationInput)
        {
            return await Task.FromResult(VMOperationsService.VMPowerOperation(subscriptionId, userName, vmOperationInput));
        }
        #endregion

        #region Edited from the use of AdminService
        public void DeleteVirtualMachine(DeleteVMConfigInput input)
        {
            // Admin wrapper: it reuses the tenant flow with the fixed user name, so call logs show
            // "administrator" and IsAdmin decides whether a force delete happens.
            DeleteVMConfig(input.SubscriptionId, "administrator", input);
        }

        public string DownloadRDP(DownloadRDPInput input)
        {
            return DownloadRDP(input.SubscriptionId, "administrator", input);
        }

        /// <summary>
        /// The admin entry point loads the command by id and always takes the synchronous script
        /// path, never the operation-template path.
        /// </summary>
        public CustomCommandResultOut ExecuteVMCustomCommand(VMCustomCommandInput input)
        {
            using (var context = _vConnectRepositoryFactory.Create())
            {
                IResourceCommandData customCommand = context.GetResourceCommand(input.CommandId);
                return ExecuteVMCustomCommandAsScript(input.SubscriptionId, "administrator", input, customCommand);
            }
        }

        public List<VMInfoOut> GetHostVirtualMachines(int id, Query gridOptions = null)
        {
            throw new NotImplementedException();
        }

        public UpdateVMOptions GetUpdateVMOptions()
        {
            throw new NotImplementedException();
        }

        public Task<VMConfigDataInfo> UpdateVMConfig(UpdateVMConfigInput input)
        {
            return UpdateVMConfig(input.SubscriptionId, "administrator", input);
        }

        public QueryResult<VMInfoOut> GetVirtualMachines(Query gridOptions, string vmNameFilter, string userAccountFilter,
            string businessUnitFilter)
        {
            throw new NotImplementedException();
        }

        public void ResetVirtualMachineState(DeleteVMConfigInput input)
        {
            throw new NotImplementedException();
        }

        public Task<VMOperationResultOut> VMPowerOperation(VMOperationInput vmOperationInput)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Edited from the use of AzureService
        /// <summary>
        /// Silently does nothing when the VM is not found in the subscription or is already
        /// Deleted. Otherwise it checks the status against the allowed list, marks the row as
        /// deleting, saves, then adds a delete deployment and saves again.
        /// </summary>
        protected static void EnqueueDeleteVMTemplate(string subscriptionId, DeleteVMConfigInput input,
            IVConnectRepository context, string userName)
        {
            var vmConfig = context.VMConfigDatas.FirstOrDefault(v => v.SubscriptionId == subscriptionId && v.Id == input.VmConfigDataId);

            if (vmConfig != null &&  vmConfig.CurrentState != ResourceConfigState.Deleted)
            {
                if (!ValidVmConfigOperationStatusesForDeletion.Contains(vmConfig.OperationStatus))
                    throw new SelbeLixOpError("Delete operation not allowed in current state");

                // These fields are saved before the deployment is queued, so the in-progress
                // status is stored even if queuing fails. LastOperationTime is set to the SQL
                // minimum datetime instead of the current time.
                vmConfig.UpdatedByUser = userName;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.PowerOffAndDeleteVMInProgress;
                vmConfig.DesiredState = ResourceConfigState.Deleted;
                vmConfig.LastOperationTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                context.SaveChanges();
                // Errors after the first save are not thrown again. They are written to the event
                // log and the row is marked DeleteFailed, so DeleteVMConfig still goes on to clear
                // the cache and returns normally.
                try
                {
                    // The VM is removed from the status updater's access list before the delete
                    // deployment is added.
                    VMStatusUpdaterScheduledTask.RemoveFromAccessList(vmConfig);
                    var templatesDirRoot = context.GetOperationTemplatesDir(vmConfig.ConnectionId, Public.Contracts.ConnectionTypeEnum.VSphere);
                    
                    var template = new DeleteVMTemplate(vmConfig.VMName, vmConfig.ConnectionId,
                        vmConfig.Id, vmConfig.SubscriptionId, userName, templatesDirRoot, "VCenterStandAloneVMDeleteTemplate.json");

                    var deploymentData = new DeploymentData(template.GetDeploymentData());
                    

                    context.Deployments.Add(deploymentData);

                    context.SaveChanges();
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format("Error enqueing delete deployment task. Subscription Id: {0}. VM Id: {1}. Error: {2}", input.SubscriptionId, input.VmConfigDataId, e);
                    EventLogLogger.LogError(errorMessage);
                    // The row is read again through the same context so the failure details can be
                    // saved on it.
                    var vmConfigData = context.VMConfigDatas.FirstOrDefault(v => v.SubscriptionId == subscriptionId && v.Id == input.VmConfigDataId);
                    if (vmConfigData != null)
                    {
                        vmConfigData.OperationStatus = ResourceConfigOperationStatus.DeleteFailed;
                        vmConfigData.LastOperationMessage = errorMessage;
                        vmConfigData.LastOperationTime = System.DateTime.UtcNow;
                        context.SaveChanges();
                    }
                }
            }
        }
        #endregion AzureService

        #region Edited from the use of Provider
        public Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmUniqueId)
        {
            throw new NotImplementedException();
        }

        public Task<VMInfoOut> GetVirtualMachine(string subscriptionId, string resourcePoolName, string userName, int vmConfigId, string vmName)
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Returns image bytes fetched from the connection's host for a VM. The VM id is the third
        /// colon-separated part of its unique id, or comes from the runtime cache when there is no
        /// unique id. An empty array is returned when neither is available.
        /// </summary>
        public byte[] GetScreenShot(string subscriptionId, ScreenshotInput input)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations("Core");

            IVSphereConnectionData connection;
            string vmUniqueId = string.Empty;
            string HostMorId = string.Empty;
            using (var context = this._vConnectRepositoryFactory.Create())
            {
                // The context is used only to resolve the VM details and the connection; it is
                // disposed before any network call is made.
                var vmDetails = VSphereOperationsService.GetVirtualMachineDetails(context, input.VMConfigId, IsAdmin, subscriptionId);
                connection = vmDetails.Connection;
                vmUniqueId = vmDetails.VMUniqueId;
            }

            if (string.IsNullOrEmpty(vmUniqueId))
            {
                // Used only when the stored config has no unique id. If the cache has no runtime
                // data either, an empty image is returned instead of an error.
                var vmRuntimeData = VMRuntimeCache.TryGetVMRuntimeData(this._vConnectRepositoryFactory, input.VMConfigId);
                if (vmRuntimeData == null)
                {
                    return new byte[0];
                }
                HostMorId = vmRuntimeData.VMId;
            }
            else
            {
                HostMorId = vmUniqueId.Split(':')[2];
            }
            // Only the host and port of HostServerUrl are kept, and the request always uses https
            // regardless of the original scheme.
            var uri = new Uri(connection.HostServerUrl);
            var endpoint = String.Concat(uri.Host, ":", uri.Port);

            //Using the endpoint get the IP and port number to connect to
            var req = (HttpWebRequest)HttpWebRequest.Create(string.Format("https://{0}/screen?id={1}&w={2}&h={3}", endpoint.ToString(), HostMorId, input.Width, input.Height));
            // The connection's stored user name and password are sent as network credentials on
            // this request.
            req.Credentials = new NetworkCredential(connection.UserName, connection.Password);
            var resp = req.GetResponse();

            // The buffer is sized from the response's Content-Length, so the loop below fills
            // exactly that many bytes.
            var contenLength = (int)resp.ContentLength;
            var imageData = new byte[contenLength];
            var loopCounter = 0;

            //read the data from response to imageData byte array
            using (var stream = resp.GetResponseStream())
            {
                // Each Read fills the rest of the buffer. Once the buffer is full, the next Read
                // asks for zero bytes, returns 0, and the filled buffer is returned. An early end
                // of stream also returns the buffer, with unread bytes left as zeros.
                do
                {
                    var bytesRead = stream.Read(imageData, loopCounter, contenLength - loopCounter);
                    if (bytesRead == 0) return imageData;
                    loopCounter += bytesRead;
                }
                while (loopCounter <= contenLength);
                throw new Exception("something went wrong in reading and passing the image data");
            }
        }
    }
}
