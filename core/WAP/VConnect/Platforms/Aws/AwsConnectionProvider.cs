/*
 * Connects the admin and tenant virtual-machine manager interfaces to Amazon EC2 for one AWS
 * connection. The constructor turns the connection data into an AwsConnection and gives a
 * VConnectAwsClient that connection's access key, secret key and region. That client handles
 * direct EC2 calls such as power operations, resizing, instance lookup, volume details and Windows
 * password retrieval. Longer work is not run inline: VM creation, queued deletes and
 * template-based custom commands are written as DeploymentData rows built from operation templates
 * and left for later processing. Many public entry points open their own repository from the
 * factory, write a call log first, and on failure mark that log failed before rethrowing the error
 * as an operation error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.WindowsAzure.Management.Models;
using Amazon.EC2;
using Amazon.EC2.Model;
using System.Threading;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Platforms.Aws.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Platforms.Aws.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using System.Data.Entity;
using System.Net;
using SelbeLix.WAP.VConnect.Api.Extensions;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SimpleClient.Providers;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.Platforms.Aws
{
    /// <summary>
    /// Holds one AWS connection's credentials and client for the life of the instance. The admin
    /// flag fixed at construction decides whether RDP permission checks run, whether a force delete
    /// is honoured, and how quota checks treat the caller.
    /// </summary>
    public class AwsConnectionProvider : IAdminVirtualMachineManager, ITenantVirtualMachineManager
    {
        /// <summary>
        /// Read once when the type is initialized. When true, the fully processed custom-command
        /// and disk-operation scripts are written to the event log before they execute.
        /// </summary>
        private static readonly bool IsLogScript = Utils.IsLogScript;
        /// <summary>
        /// Backs IsAdmin. VMService also reads it, and it is passed into the quota checks in
        /// UpdateVMConfig and the custom-command paths.
        /// </summary>
        private bool _isAdmin;
        private readonly DatabaseSetting _databaseSetting;
        /// <summary>
        /// Creates a fresh repository per public call. Methods dispose what they create through
        /// using blocks, so no repository outlives a single call.
        /// </summary>
        private readonly IVConnectRepositoryFactory VConnectRepoFactory;
        private readonly IOperationsDBContextFactory OperationsDBFactory;
        /// <summary>
        /// Parsed from the connection data passed to the constructor. It supplies the credentials,
        /// region, connection id and connection type used throughout the class.
        /// </summary>
        private readonly AwsConnection _awsConnection;
        /// <summary>
        /// One client shared by every EC2 call in this instance. The constructor sets its
        /// credentials, and GetVirtualMachineByVmUniqueId sets them again from the same connection
        /// before it queries.
        /// </summary>
        private readonly VConnectAwsClient _awsClient;

        /// <summary>
        /// These are the operation statuses in which EnqueueDeleteVMTemplate lets a delete proceed.
        /// A VM whose status is anything else, such as Processing while a power-off or snapshot
        /// runs, is refused instead of queued.
        /// </summary>
        private static readonly List<ResourceConfigOperationStatus> AllowedStatusList = new List<ResourceConfigOperationStatus>
        {
            ResourceConfigOperationStatus.Success,
            ResourceConfigOperationStatus.Failure,
            ResourceConfigOperationStatus.PermissionFailure,
            ResourceConfigOperationStatus.TimedOut
        };

        /// <summary>
        /// The connection data has to be parsed into _awsConnection before SetCreds, because the
        /// key id, secret and region all come from it.
        /// </summary>
        public AwsConnectionProvider(IConnectionData connectionData,
            IVConnectRepositoryFactory vConnectRepoFactory, IOperationsDBContextFactory operationsDBFactory, bool isAdmin)
        {
            _isAdmin = isAdmin;
            this.VConnectRepoFactory = vConnectRepoFactory;
            this.OperationsDBFactory = operationsDBFactory;
            _awsConnection = new AwsConnection(connectionData);
            _awsClient = new VConnectAwsClient();
            _awsClient.SetCreds(_awsConnection.AwsAccessKeyId, _awsConnection.AwsSecretAccessKey, _awsConnection.RegionName);
        }

        /// <summary>
        /// Builds a new VirtualMachinesService on every access and passes it the current IsAdmin
        /// value. Nothing is cached, so two reads in one method yield separate service objects that
        /// share only the repository factory.
        /// </summary>
        public IVirtualMachinesService VMService => new VirtualMachinesService(VConnectRepoFactory, IsAdmin);

        private bool IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }

        #region Create VM

        /// <summary>
        /// Runs in order: write a call log, sanitize the template parameters, finalize the VM name,
        /// then create the config row, which also checks the license, quota and template id. After
        /// that it queues an EC2 deployment. The caller can pass the operation template inline as
        /// JSON; without it, the template is taken from the operation-templates directory
        /// configured for the connection.
        /// </summary>
        public IVMConfigData CreateVmConfig(string subscriptionId, string userName, CreateVMConfigInput input,
            string operationsTemplateJson = null)
        {
            using (var vcRepo = VConnectRepoFactory.Create())
            {
                CallLogsRepository callLogRepo = new CallLogsRepository(vcRepo as VConnectDataContext);
                callLogRepo.AddCallLog(subscriptionId, userName, ApiConstants.OperationCreate, input.VMName);
                // The sanitized values replace the caller's values on the input. Name finalization
                // and CreateVMConfig then work from the checked parameter set.
                input.TemplateParamValues = GetTemplateParamValues(vcRepo, input);
                input.VMName = VMService.FinalizeAndGetVMName(subscriptionId, input, vcRepo);
                IVMConfigData vmConfig = CreateVMConfig(vcRepo, subscriptionId, input, userName);

                // In demo mode the config is reported as successful and no deployment is queued.
                // The config row itself is already stored, because CreateVMConfig calls
                // SaveChanges before it returns.
                if (Utils.IsDemoMode)
                {
                    vmConfig.CurrentState = ResourceConfigState.Success;
                    return vmConfig;
                }

                // Saves the config changes before the deployment is built, because the deployment
                // is written through a separate operations context.
                vcRepo.SaveChanges();

                // A non-empty JSON string is passed through with the flag set to true. Otherwise
                // the connection's template directory is looked up and passed with the flag set to
                // false, so the third argument of OnCreateVM holds either JSON or a path.
                if (!string.IsNullOrEmpty(operationsTemplateJson))
                    return OnCreateVM(userName, vmConfig, operationsTemplateJson, true, vcRepo);
                else
                {
                    string brokeredServicesDir = vcRepo.GetOperationTemplatesDir(vmConfig.ConnectionId, vmConfig.ConnectionType);
                    return OnCreateVM(userName, vmConfig, brokeredServicesDir, false, vcRepo);
                }
            }
        }

        /// <summary>
        /// Create multiple VM deployments input
        /// </summary>
        public ICollection<IDeploymentData> CreateVmDeployments(string subscriptionId, string userName, ICollection<CreateVMConfigInput> inputs)
        {
            // Passes the config creator and the static deployment builder as delegates. The shared
            // VirtualMachinesService decides how and when they run for the inputs.
            CreateVmDeploymentsParams param = new CreateVmDeploymentsParams(subscriptionId, userName, inputs,
                CreateVMConfig, AwsConnectionProvider.CreateAwsVm);

            return this.VMService.CreateVmDeployments(param);
        }

        public ICollection<IDeploymentData> CreateNetworkDeployments(string subscriptionId, string userName, long resourceTemplateId, ICollection<NetworkInput> inputs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Opens an operations context separate from the VConnect repository, adds the deployment
        /// built by CreateAwsVm and saves it there. Returns the same vmConfig object it received,
        /// without reloading it.
        /// </summary>
        public IVMConfigData OnCreateVM(string userName, IVMConfigData vmConfig, string operationsTemplate,
            bool isOperationsTemplateJson, IVConnectRepository vConnectRepository)
        {
            using (var opsContext = OperationsDBFactory.Create())
            {
                CreateAwsVm(userName, vmConfig, operationsTemplate, isOperationsTemplateJson,
                vConnectRepository, opsContext);
                opsContext.SaveChanges();
            }

            return vmConfig;
        }

        /// <summary>
        /// Static so that it can be handed to CreateVmDeploymentsParams as a delegate.
        /// VMTemplateId.Value requires a template id, which CreateVMConfig enforces before any
        /// config exists. The deployment is only added to opsContext here, and saving is left to
        /// the caller, as OnCreateVM shows.
        /// </summary>
        private static IDeploymentData CreateAwsVm(string userName, IVMConfigData vmConfig,
            string brokeredServicesDir, bool isOperationsTemplateJson, IVConnectRepository vConnectRepository, IOperationsDBContext opsContext)
        {
            DeployAwsEc2VmTemplate deployTpl = null;

            // The two constructor calls differ only in the trailing flag. With it,
            // brokeredServicesDir is read as template JSON; without it, the constructor's default
            // applies and the argument is a directory.
            if (isOperationsTemplateJson)
            {
                deployTpl = new DeployAwsEc2VmTemplate
                    (vmConfig.VMName, vmConfig.VMTemplateId.Value, vmConfig.ConnectionId,
                    vmConfig.Id, vmConfig.SubscriptionId, userName,
                    brokeredServicesDir, isOperationsTemplateJson);
            }
            else
            {
                deployTpl = new DeployAwsEc2VmTemplate
                    (vmConfig.VMName, vmConfig.VMTemplateId.Value, vmConfig.ConnectionId,
                    vmConfig.Id, vmConfig.SubscriptionId, userName,
                    brokeredServicesDir);
            }

            // Copies the template's deployment description into a DeploymentData entity so the
            // operations context can store it.
            DeploymentData processData = new DeploymentData(deployTpl.GetDeploymentData());

            return opsContext.AddDeployment(processData);
        }

        /// <summary>
        /// Checks the license count, template id and subscription quota, derives the AWS name, then
        /// adds and saves the config with two custom properties. Any exception on the way,
        /// including the validation errors thrown here, writes a failed call log and surfaces as an
        /// operation error that carries only the original message.
        /// </summary>
        private IVMConfigData CreateVMConfig(IVConnectRepository vConnectRepository, string subscriptionId, CreateVMConfigInput input, string userName)
        {
            try
            {
                // Counts non-deleted AWS configs and adds one for the VM being created, so the
                // license check sees the total after creation. For example, 4 existing AWS VMs
                // check a count of 5 against the license.
                int maxVMCount = vConnectRepository.GetAllVMConfigs().Where(obj => obj.CurrentState != ResourceConfigState.Deleted && obj.ConnectionType == ConnectionTypeEnum.Aws).Count() + 1;
                VConnectLicenseManager.CheckVMCountQuota(maxVMCount);

                if (!input.VMTemplateId.HasValue)
                {
                    throw new SelbeLixOpError(Resources.VMTemplateIdNotProvided);
                }

                // Sanitizes again because this method is also reached through the
                // CreateVmDeployments delegate, where CreateVmConfig's earlier call does not run.
                input.TemplateParamValues = GetTemplateParamValues(vConnectRepository, input);
                ParameterValues parameterValues = input.TemplateParamValues;
                // Only an enabled instance in the VM compute group with the requested id is
                // accepted. A missing, disabled or wrong-group id leaves computeInstance null.
                IComputeInstanceData computeInstance = vConnectRepository.GetComputeInstances(s => s.ComputeInstanceGroup == ApiConstants.ComputeGroupVm &&
                    s.IsEnabled &&
                    s.Id == input.ComputeInstanceId)
                    .FirstOrDefault();

                // Without a matching compute instance, the quota is checked against 1 core and
                // 1024 MB.
                int cpuCores = computeInstance?.CPUCores ?? 1;
                long memoryMB = computeInstance?.MemoryMB ?? 1024;
                SubscriptionQuotaUsage quotaUsage = vConnectRepository.GetSubscriptionQuotaUsage(subscriptionId);
                string errorString;

                // Checks the cores and memory against the subscription's remaining quota, along
                // with the fixed 1 and 0 arguments. On failure, errorString is placed into the
                // quota-consumed message.
                if (!quotaUsage.IsWithinLimits(cpuCores, memoryMB, 1, 0, out errorString))
                    throw new SelbeLixOpError(string.Format(Resources.QuotaConsumedForTheSubscription, errorString));

                ParamVal dccVal = parameterValues.Values.FirstOrDefault(s => s.Name == AwsVMTemplateDef.DccParam);
                string aviTempName = dccVal?.Value;
                ParamVal awsRegionParam = parameterValues.Values.FirstOrDefault(s => s.Name == AwsVMTemplateDef.AwsRegion);
                string tempVMName = null;

                // A non-empty region parameter wins; otherwise the name is the subscription id
                // joined to the DCC parameter value by an underscore. With subscription "ab_12"
                // and DCC value "web", tempVMName is "ab_12_web". Concatenating a null DCC value
                // adds nothing, giving "ab_12_".
                if (awsRegionParam == null || string.IsNullOrEmpty(awsRegionParam.Value))
                    tempVMName = subscriptionId + "_" + aviTempName;
                else
                    tempVMName = awsRegionParam.Value;

                // Strips every underscore, including any inside the subscription id, so
                // "ab_12_web" becomes "ab12web" and "ab_12_" becomes "ab12".
                string vmName = tempVMName.Replace("_", string.Empty);

                IVMConfigData vmConfig = vConnectRepository.AddVMConfig(subscriptionId, input, quotaUsage, userName);

                // Store unique-name and avi name
                vmConfig.SetCustomProperty(AwsVMTemplateDef.AwsVmName, vmName, false);
                // Stores the DCC value next to the derived AWS name on the config. The SaveChanges
                // below then persists both properties with the new row.
                vmConfig.SetCustomProperty(AwsVMTemplateDef.AwsDccName, aviTempName, false);
                vConnectRepository.SaveChanges();

                return vmConfig;
            }
            catch (Exception ex)
            {
                // The failure log is written through the same repository the work used. Callers
                // therefore receive an operation error even when the original exception was of
                // another type.
                CallLogsRepository callLogRepo = new CallLogsRepository(vConnectRepository as VConnectDataContext);
                callLogRepo.AddCallLog(subscriptionId, userName, ApiConstants.OperationCreate, input.VMName,
                    string.Format(Resources.Failed, ex.Message), null, true);
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Loads the template definition by the input's template id, then loads the parameter spec
        /// through the definition's own VMTemplateId, and sanitizes the caller's values against
        /// both. VMTemplateId must have a value, because Nullable.Value throws
        /// InvalidOperationException when it is empty.
        /// </summary>
        public ParameterValues GetTemplateParamValues(IVConnectRepository context, CreateVMConfigInput input)
        {
            IVSphereVMTemplateDefData vmTemplateDef = context.GetVMTemplateDef(input.VMTemplateId.Value);
            IVMTemplateParamSpecData vmTemplateParamSpec = context.GetVMTemplateParamSpec(vmTemplateDef.VMTemplateId);

            return ParamDefHelper.GetSanitizedParamValues(vmTemplateDef, input.TemplateParamValues, vmTemplateParamSpec);
        }

        #endregion

        #region VirtualMachineManager IsVMNameInUse
        /// <summary>
        /// A name counts as in use if any config matches the same name, subscription and
        /// connection. The state of the matching config does not matter here.
        /// </summary>
        public bool IsVMNameInUse(ValidateVMNameInput input)
        {
            using (var context = VConnectRepoFactory.Create())
            {
                return context.GetVMConfigsWithName(input.VMName, input.SubscriptionId, input.ConnectionId).Any();
            }
        }

        /// <summary>
        /// Gives the shared service a repository that this method owns and disposes once the result
        /// has been returned.
        /// </summary>
        public VMNameValidationOut PreValidateVMName(ValidateVMNameInput input)
        {
            using (var context = VConnectRepoFactory.Create())
            {
                return VMService.PreValidateVMName(input, context);
            }
        }
        #endregion

        #region Delete VM
        /// <summary>
        /// Looks the VM up by subscription and id, logs the call, checks the delete permission, and
        /// then deletes either directly or through a queued template. The permission check uses the
        /// plain delete operation even when the call is logged as a force delete. Demo mode returns
        /// after the check without touching the VM.
        /// </summary>
        public void DeleteVMConfig(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            using (IVConnectRepository vConnectRepository = VConnectRepoFactory.Create())
            {
                IVMConfigData vmConfig = vConnectRepository.VMConfigDatas.FirstOrDefault(v => (v.SubscriptionId == subscriptionId)
                                                            && v.Id == input.VmConfigDataId);

                string opName = (input.IsForceDelete) ? ApiConstants.OperationForceDelete : ApiConstants.OperationDelete;
                CallLogsRepository callLogRepo = new CallLogsRepository(vConnectRepository as VConnectDataContext);
                // The call log is written before the try, so an attempt is recorded even when the
                // permission check then rejects it. The VM name comes from the config found above.
                callLogRepo.AddCallLog(subscriptionId, userName, opName, vmConfig.VMName);

                try
                {
                    SubscriptionPermissionsHelper.CheckOperationPermission(vConnectRepository, subscriptionId, ApiConstants.OperationDelete);
                    if (Utils.IsDemoMode)
                        return;
                    // A force delete runs directly only for an admin instance. When a tenant asks
                    // for one, the request falls through to the queued delete path.
                    if (input.IsForceDelete && this.IsAdmin)
                    {
                        CommonVirtualMachineService.ForceDeleteVm(subscriptionId, input, vConnectRepository, userName);

                        // The shared service handles the record side first. The EC2 instance is
                        // then deleted at once through the client, with no deployment queued.
                        DeleteAwsEc2VmOp.DeleteEc2Vm(vmConfig, vConnectRepository, _awsClient);
                    }
                    else
                    {
                        EnqueueDeleteVMTemplate(subscriptionId, input, vConnectRepository, userName);
                    }
                    // Clears the subscription's cached VM configs after either path, so later
                    // reads pick up the new desired state.
                    SubscriptionConfigUpdater.InvalidateVMConfigCache(subscriptionId);
                }
                catch (Exception ex)
                {
                    callLogRepo.AddCallLog(subscriptionId, userName, opName, vmConfig.VMName, string.Format(Resources.Failed, ex.Message), null, true);
                    throw new SelbeLixOpError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the config again from the given context. If it is missing or already deleted, the
        /// method returns without error and queues nothing. Otherwise it freezes the VM's status,
        /// stores that change, and adds a delete deployment through the same context.
        /// </summary>
        protected static void EnqueueDeleteVMTemplate(string subscriptionId, DeleteVMConfigInput input, IVConnectRepository context, string userName)
        {
            IVMConfigData vmConfig = context.VMConfigDatas.FirstOrDefault(c => (c.SubscriptionId == subscriptionId)
                                                            && c.Id == input.VmConfigDataId);

            if (vmConfig != null && vmConfig.CurrentState != ResourceConfigState.Deleted)
            {
                // We need to cancel any ongoing operation on this resource before we can attempt a delete.
                // To do this, we first mark the VM with TimedOut as the final Failed status. This would cause
                // the next Processing cycle to NOT pick up this VM for processing, and hence will not access it.
                // Once that is done, we trigger a delete, which we perform via a delete operation template.
                // We do not use (VM)DeleteConfig anywhere, since it would anyways get tied up with the same issue,
                // i.e. pending configure operation.
                // If for whatever reason the new status changes we also bail out here.
                if (!AllowedStatusList.Contains(vmConfig.OperationStatus))
                {
                    throw new SelbeLixOpError(Resources.VMResourceIsBeingNotSafeToRemove);
                }

                vmConfig.UpdatedByUser = userName;

                // Since a delete can trigger while a power-off, snapshot, etc, is ongoing nd the status is Processing, 
                // we have to arrest those changes and queue up the delete op as the next in order.
                vmConfig.OperationStatus = ResourceConfigOperationStatus.TimedOut;
                // Records the intent to delete alongside the TimedOut status, before the delete
                // deployment exists.
                vmConfig.DesiredState = ResourceConfigState.Deleted;
                // Sets the last operation time to the earliest value a SQL datetime column can
                // hold.
                vmConfig.LastOperationTime = SqlDateTime.MinValue.Value;
                // The status change is stored before the VM leaves the access list and before the
                // template is built. The processing cycle therefore stops picking the VM up even
                // if queuing the delete later fails.
                context.SaveChanges();
                // Removes the config from the status updater's access list after the TimedOut
                // status has been saved.
                VMStatusUpdaterScheduledTask.RemoveFromAccessList(vmConfig);

                // The directory is looked up with the connection type fixed to Aws, not with the
                // type stored on the config.
                string brokeredServicesDir = context.GetOperationTemplatesDir(vmConfig.ConnectionId, ConnectionTypeEnum.Aws);

                DeleteAwsEc2VmTemplate deleteTemplate =
                    new DeleteAwsEc2VmTemplate(vmConfig.VMName, vmConfig.VMTemplateId.Value, vmConfig.ConnectionId,
                    vmConfig.Id, vmConfig.SubscriptionId, userName, brokeredServicesDir);

                DeploymentData processData = new DeploymentData(deleteTemplate.GetDeploymentData());

                // Unlike creation, the delete deployment is added to the VConnect repository's
                // Deployments set and saved there with a second SaveChanges.
                context.Deployments.Add(processData);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Admin entry point that logs as "Admin". IsForceDelete on the input still takes effect
        /// only when this provider was constructed with the admin flag.
        /// </summary>
        public void DeleteVirtualMachine(DeleteVMConfigInput input)
        {
            DeleteVMConfig(input.SubscriptionId, "Admin", input);
        }

        #endregion

        #region RDP
        /// <summary>
        /// Builds a two-line RDP file whose address is chosen in this order: the caller's selected
        /// IP, then the stored host-name property, then the runtime IP. With no selected IP and a
        /// stored host name "host-a", the result is "full address:s:host-a" followed by CRLF and
        /// "server port:i:3389".
        /// </summary>
        public string DownloadRDP(string subscriptionId, string userName, DownloadRDPInput input)
        {
            // The {0} placeholder takes the address and {1} the port; both are filled in by the
            // String.Format call further down.
            const string RDPHeader = "full address:s:{0}" + "\r\n";

            string rdpData = RDPHeader + "server port:i:{1}";

            using (var vcRepo = VConnectRepoFactory.Create())
            {
                CallLogsRepository callLogRepo = new CallLogsRepository(vcRepo as VConnectDataContext);
                ICallLogData callLog = callLogRepo.AddCallLog(subscriptionId, userName, ApiConstants.OperationRDP,
                    input.VMName, input.HostName);

                try
                {
                    // Tenants need the modify-VM permission to download the file. Admin instances
                    // skip this check.
                    if (!IsAdmin)
                        SubscriptionPermissionsHelper.CheckOperationPermission(vcRepo, subscriptionId,
                            ApiConstants.OperationModifyVM);

                    // Tries the runtime cache first and falls back to the runtime table, matching
                    // rows by config id.
                    IVMRuntimeData vmRuntimeData = VMRuntimeCache.TryGetVMRuntimeData(VConnectRepoFactory, input.VMConfigId);

                    if (vmRuntimeData == null)
                        vmRuntimeData = vcRepo.VMRuntimeDatas.FirstOrDefault(d => d.VMConfigDataId == input.VMConfigId);
                    string hostNameOrIpAddress;
                    // GetVmInfoOut fills this same custom-property key with the instance's public
                    // IP address.
                    string customHostName = vmRuntimeData.GetCustomProperty(AwsConstants.RuntimeDataHostName);

                    if (!string.IsNullOrEmpty(input.SelectedIpAddress))
                        hostNameOrIpAddress = input.SelectedIpAddress;
                    else if (!string.IsNullOrEmpty(customHostName))
                        hostNameOrIpAddress = customHostName;
                    else
                        hostNameOrIpAddress = vmRuntimeData.IpAddress;

                    // The port is fixed at 3389 for every VM and is not read from runtime data.
                    rdpData = String.Format(rdpData, hostNameOrIpAddress, 3389);

                    // Marks the call log successful only once the text has been formatted. Any
                    // failure before this point goes to the catch below.
                    callLogRepo.UpdateCallLog(callLog.TrackingId, false);
                }
                catch (Exception ex)
                {
                    callLogRepo.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                    throw new SelbeLixOpError(ex.Message);
                }

                return rdpData;
            }
        }

        /// <summary>
        /// Admin overload that logs the call as "Admin". It is still subject to the IsAdmin check
        /// inside the main overload.
        /// </summary>
        public string DownloadRDP(DownloadRDPInput input)
        {
            return DownloadRDP(input.SubscriptionId, "Admin", input);
        }

        /// <summary>
        /// Sends the instance id and the connection's private key material to the client, which
        /// returns the decrypted Windows password. Fails through GetKeyPair when the key pair is
        /// missing or the connection id does not match.
        /// </summary>
        public string GetAwsWindowsVMPassword(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            KeyPair keyPairObject = GetKeyPair(subscriptionId, vmConfig, connectionId, context);
            return _awsClient.GetWindowsVMPassword(vmConfig.UniqueId, keyPairObject.KeyMaterial);
        }

        /// <summary>
        /// Returns the key material itself, the private key text stored for the subscription's
        /// connection, so the caller receives secret data.
        /// </summary>
        public string DownloadAwsKeyPair(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            KeyPair keyPairObject = GetKeyPair(subscriptionId, vmConfig, connectionId, context);
            return keyPairObject.KeyMaterial;
        }

        /// <summary>
        /// Rejects a config that belongs to a different connection than the one requested. It then
        /// reads the key pair JSON stored as a custom property on the subscription's connection
        /// info and deserializes it into the EC2 SDK KeyPair model with Newtonsoft.Json. An empty
        /// property produces an error naming the VM.
        /// </summary>
        private KeyPair GetKeyPair(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            if(vmConfig.ConnectionId != connectionId)
            {
                throw new SelbeLixOpError("Invalid vmconfig for connection!");
            }
            var connection = context.GetSubscriptionConnectionInfo(subscriptionId, vmConfig.ConnectionId, vmConfig.ConnectionType);
            string keyPair = connection.GetCustomProperty(AwsConstants.KeyPairJson);
            if (string.IsNullOrEmpty(keyPair))
            {
                throw new SelbeLixOpError(string.Format("Unable to download KeyPair or password for '{0}'", vmConfig.VMName));
            }

            return JsonConvert.DeserializeObject<KeyPair>(keyPair);
        }

        public string DownloadConsoleConnect(string subscriptionId, string userName, VMOperationInput input)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Get VM Create options

        /// <summary>
        /// Stops with the quota-consumed error when nothing is left. Otherwise it fills in CPU and
        /// memory caps derived from the remaining quota, the connection, the hide-name setting, the
        /// allowed AWS templates and the compute instances, all read within one repository scope.
        /// </summary>
        public CreateVMOptions GetCreateVMOptions(string subscriptionId, string userName, ISubscriptionConnectionsData subConnection)
        {
            SubscriptionQuotaUsage subscriptionQuota;
            CreateVMOptions createVmOptions;

            using (var vcRepo = VConnectRepoFactory.Create())
            {
                subscriptionQuota = vcRepo.GetSubscriptionQuotaUsage(subscriptionId);

                string errorString;
                if (subscriptionQuota.IsQuotaConsumed(out errorString))
                    throw new SelbeLixOpError(string.Format(Resources.QuotaConsumedForTheSubscription, errorString));

                // Despite its name, the variable holds the repository's hide-VM-name setting,
                // which is copied into IsHideVMNameInputFieldForTenants.
                bool isAdminKey = vcRepo.IsHideVMNameInputFieldForTenants();

                createVmOptions = new CreateVMOptions
                {
                    MaxCpuCores = SubscriptionQuotaHelper.GetMaxCpuCores(subscriptionQuota),
                    MaxDiskSizeMB = int.MaxValue,
                    MaxMemorySizeMB = SubscriptionQuotaHelper.GetMaximumMemorySizeMB(subscriptionQuota),
                    ConnectionId = subConnection.ConnectionId,
                    ConnectionType = subConnection.ConnectionType,
                    IsHideVMNameInputFieldForTenants = isAdminKey
                };

                AddAvailableTemplates(vcRepo, createVmOptions, subConnection);

                createVmOptions.ComputeInstances = GetComputeInstances(vcRepo);
            }

            return createVmOptions;
        }

        /// <summary>
        /// Reads the compute instances of the VM compute group and maps them for output.
        /// </summary>
        public List<ComputeInstanceOut> GetComputeInstances(IVConnectRepository context)
        {
            return MapComputeInstances(context.GetComputeInstances(ApiConstants.ComputeGroupVm));
        }

        /// <summary>
        /// Static so that other code can map instances without a provider. ToList runs the
        /// enumeration now, rather than when the caller reads the list.
        /// </summary>
        public static List<ComputeInstanceOut> MapComputeInstances(IEnumerable<IComputeInstanceData> computeInstances)
        {
            return computeInstances.Select(c => new ComputeInstanceOut(c)).ToList();
        }

        /// <summary>
        /// Resolves the available templates for this connection, filtered
        /// by the templates enabled for the subscription
        /// </summary>
        private void AddAvailableTemplates(IVConnectRepository context, CreateVMOptions options, ISubscriptionConnectionsData subConnection)
        {
            // We need only the AWS templates.
            List<IVSphereVMTemplateDefData> tenantTemplates = context.GetVMTemplateDefs(
                this._awsConnection.ConnectionType,
                this._awsConnection.ConnectionId, true).ToList();

            // Filter the allowed templates, if any, and then add to the options
            List<VMTemplateDef> tenantAndSubAllowedTemplates = VMTemplateDefsService.MapVMTemplates(
                FilterAllowedTemplates(subConnection, tenantTemplates), context.GetComputeInstances().ToList());

            // The templates are read for this provider's own connection type and id, filtered by
            // the subscription's allow-list, and then mapped together with every compute instance
            // in the repository.
            options.TemplateDefs = tenantAndSubAllowedTemplates;
        }

        /// <summary>
        /// Three cases apply. When the allowed-templates property is absent or empty, all templates
        /// pass, including ones added later. An empty JSON list allows none. Otherwise templates
        /// follow the listed order: with an allow-list of ids [7, 3, 9] and templates 3 and 7
        /// present, the result is [7, 3], and unknown id 9 is skipped.
        /// </summary>
        private static List<IVSphereVMTemplateDefData> FilterAllowedTemplates(
            ISubscriptionConnectionsData subConnection,
            List<IVSphereVMTemplateDefData> allTemplates)
        {
            List<IVSphereVMTemplateDefData> filteredTemplates = new List<IVSphereVMTemplateDefData>();

            string templatesJSon = subConnection.GetCustomProperty(
                CustomPropNames.Connection.AllowedTemplates);

            if (string.IsNullOrEmpty(templatesJSon))
            {
                // Not specified, so all templates are chosen, including future added ones
                return allTemplates;
            }

            List<VMTemplateBasicInfo> enabledBasicInfo =
                JsonConvert.DeserializeObject<List<VMTemplateBasicInfo>>(templatesJSon);

            // An empty deserialized list is different from a missing property: it explicitly
            // blocks every template.
            if (enabledBasicInfo.Count < 1)
            {
                // None explicitly specified, so none allowed
                return filteredTemplates;
            }

            foreach (VMTemplateBasicInfo tmpBasic in enabledBasicInfo)
            {
                // A repeated id in the allow-list adds the same template again, because the match
                // is made once for each list entry.
                IVSphereVMTemplateDefData goodTemplate =
                    allTemplates.FirstOrDefault(template => template.VMTemplateId == tmpBasic.VMTemplateId);

                if (goodTemplate != null)
                {
                    filteredTemplates.Add(goodTemplate);
                }
            }

            return filteredTemplates;
        }

        public ProductFeatures GetEnabledFeatures(string subscriptionId, string userName)
        {
            throw new NotImplementedException();
        }

        public List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, string userName)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Get VM update options

        /// <summary>
        /// Collects the compute instances allowed by the VM's template and the subscription's
        /// resource groups within one repository scope, and returns them together.
        /// </summary>
        public UpdateVMOptions GetUpdateVMOptions(string subscriptionId, int vmConfigId, string userName)
        {
            List<ComputeInstanceOut> computeInstances = new List<ComputeInstanceOut>();
            List<ResourceGroupInfo> resourceGroups = new List<ResourceGroupInfo>();

            using (var vcr = VConnectRepoFactory.Create())
            {
                computeInstances = GetVmTemplateComputeInstances(subscriptionId, vmConfigId, vcr);
                // Get VM/Subscription ResourceGroups
                resourceGroups = vcr.GetSubscriptionResourceGroups(subscriptionId);
            }

            var updateInput = new UpdateVMOptions()
            {
                ComputeInstances = computeInstances,
                ResourceGroups = resourceGroups
            };

            return updateInput;
        }

        /// <summary>
        /// The config must carry a template id, since VMTemplateId.Value throws when it is empty.
        /// </summary>
        private List<ComputeInstanceOut> GetVmTemplateComputeInstances(string subscriptionId, int vmConfigId, IVConnectOpsProviderRepository context)
        {
            IVMConfigData vmConfig = context.GetVMConfig(subscriptionId, vmConfigId);
            IVSphereVMTemplateDefData vmTemplate = context.GetVMTemplateDef(vmConfig.VMTemplateId.Value);
            return GetAvailableComputeInstanceOuts(vmTemplate, context);
        }

        /// <summary>
        /// Reads the instance-type options from the template's parameter definition and resolves
        /// them against the compute instances in the repository.
        /// </summary>
        public static List<ComputeInstanceOut> GetAvailableComputeInstanceOuts(IVSphereVMTemplateDefData vmTemplate,
          IVConnectOpsProviderRepository context)
        {
            List<OptionValue> optionValues = GetVmTemplateAwsComputeInstances(vmTemplate);

            return GetAvailableComputeInstanceOuts(optionValues, context);
        }

        /// <summary>
        /// A null or empty option list means the template does not restrict the choice, so all
        /// enabled VM-group instances are returned. Otherwise each option's Key is matched to an
        /// enabled instance Name. Options with no match are dropped, and the result keeps the
        /// option order.
        /// </summary>
        public static List<ComputeInstanceOut> GetAvailableComputeInstanceOuts(List<OptionValue> optionValues,
          IVConnectOpsProviderRepository context)
        {
            if (optionValues == null || optionValues.Count == 0)
            {
                // ToList runs the query before the projection, so the ComputeInstanceOut
                // constructor runs on loaded objects.
                return context.GetComputeInstances(c => c.ComputeInstanceGroup == ApiConstants.ComputeGroupVm && c.IsEnabled)
                    .ToList()
                    .Select(c => new ComputeInstanceOut(c))
                    .ToList();
            }

            List<ComputeInstanceOut> computeInstances = new List<ComputeInstanceOut>();

            //NOTE: ApiConstants.ComputeGroup is fixed as "VM" and based on this value the query is being filtered, so we need to match the same during VM provisioning also
            foreach (OptionValue option in optionValues)
            {
                IComputeInstanceData computeInstance = context
                    .GetComputeInstances
                        (s => (s.Name == option.Key) && s.IsEnabled && s.ComputeInstanceGroup == ApiConstants.ComputeGroup)
                    .FirstOrDefault();

                if (computeInstance != null)
                {
                    computeInstances.Add(new ComputeInstanceOut(computeInstance));
                }
            }

            return computeInstances;
        }

        /// <summary>
        /// Searches sections, then categories, for the first parameter named with the AWS
        /// compute-instance key. Both breaks stop at the first match. No such parameter returns
        /// null. An option-type parameter returns all its options, any other type returns its
        /// default value as a single option, and a parameter with neither gives an empty list. Both
        /// the null and the empty list make the caller offer every enabled instance.
        /// </summary>
        private static List<OptionValue> GetVmTemplateAwsComputeInstances(IVSphereVMTemplateDefData vmTemplate)
        {
            ParamDef paramDef = ParamDefHelper.GetParamDef(vmTemplate.TemplateParamDefString, vmTemplate.IsEncrypted);

            Parameter instanceType = null;
            foreach (Section section in paramDef.Sections)
            {
                foreach (Category category in section.Categories)
                {
                    instanceType = category.Parameters.FirstOrDefault(s => s.Name == AwsConstants.VMAwsComputeInstance);
                    if (instanceType != null)
                        break;
                }
                if (instanceType != null)
                    break;
            }
            if (instanceType == null)
            {
                return null;
            }

            List<OptionValue> optionValues = new List<OptionValue>();

            if (instanceType.Type == Parameter.OptionType)
                optionValues.AddRange(instanceType.OptionValues);
            else if (!string.IsNullOrEmpty(instanceType.DefaultValue))
                optionValues.Add(new OptionValue { Key = instanceType.DefaultValue, Value = instanceType.DefaultValue });

            return optionValues;
        }

        public UpdateVMOptions GetUpdateVMOptions()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Get VirtualMachine Info

        /// <summary>
        /// Has no await, so it finishes synchronously and returns a completed task. An unknown
        /// instance id yields null, and the AMI is looked up so the guest name can be filled in.
        /// </summary>
        public async Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup,
            string userName, int vmConfigId, string vmUniqueId)
        {
            _awsClient.SetCreds(_awsConnection.AwsAccessKeyId, _awsConnection.AwsSecretAccessKey, _awsConnection.RegionName);
            Amazon.EC2.Model.Instance awsVM = _awsClient.GetVirtualMachineById(vmUniqueId);
            if (awsVM == null) return null;

            var img = _awsClient.GetImage(awsVM.ImageId);

            var vmInfo = GetVmInfoOut(subscriptionId, _awsConnection.ConnectionId, _awsConnection.ConnectionType, awsVM, img);
            return vmInfo;
        }

        /// <summary>
        /// Builds the view from one EC2 instance. The display name comes from the "Name" tag, the
        /// power state from the instance state, and the IP text from the private and public
        /// addresses. Disks are read through GetVmRuntimeDeviceInfos, which makes one more EC2
        /// call.
        /// </summary>
        public VMInfoOut GetVmInfoOut(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType,
            Amazon.EC2.Model.Instance awsVm, Image ami)
        {
            ResourceRuntimeState runtimeState = GetAwsVmRuntimeState(awsVm.State);
            // An instance without a "Name" tag gets a null computer name, VM name and runtime host
            // name.
            var vmName = awsVm.Tags.FirstOrDefault(obj => obj.Key == "Name")?.Value;
            List<string> ips = new List<string>() { awsVm.PrivateIpAddress, awsVm.PublicIpAddress };
            string ipAddress = string.Join(", ", ips);
            VMInfoOut vmInfo = new VMInfoOut()
            {
                ConnectionId = connectionId,
                ConnectionType = connectionType,
                SubscriptionId = subscriptionId,
                ComputerName = vmName,
                ToolsStatus = VirtualMachineToolsStatus.toolsNotInstalled,
                ConfigStatus = ResourceConfigOperationStatus.Success,
                RuntimePowerState = runtimeState,
                RuntimePowerStateDisplay = (int)ResourceRuntimeState.Running,
                IpAddress = ipAddress
            };

            // A null AMI leaves the guest full name null instead of failing.
            vmInfo.GuestFullName = ami?.Name;
            // Only a Platform equal to "Windows" is labelled Windows; any other value, null
            // included, is labelled "Linux/Unix".
            vmInfo.GuestFamily = awsVm.Platform == "Windows" ? "Windows" : "Linux/Unix";
            vmInfo.GuestGuestState = runtimeState.ToString();
            vmInfo.VMRuntimeHostName = vmName;
            vmInfo.IsHostAllowPowerOnOperations = true;
            vmInfo.IsShowRDPConnect = true;
            vmInfo.IsRuntimeDataValid = true;
            vmInfo.IsVCenterHost = false;
            vmInfo.LastUpdatedTime = DateTime.Now;
            vmInfo.NumDisks = 1;
            vmInfo.VMName = vmName;
            vmInfo.RuntimeDevices = GetVmRuntimeDeviceInfos(awsVm);

            // The public IP is stored under the runtime host-name key that DownloadRDP reads when
            // the caller has not selected an IP.
            Dictionary<string, string> customProps = new Dictionary<string, string>()
            {
                { AwsConstants.RuntimeDataHostName, awsVm.PublicIpAddress },
                { AwsConstants.InstanceType, awsVm.InstanceType }
            };
            vmInfo.CustomProperties = customProps;

            return vmInfo;
        }

        /// <summary>
        /// Collects the EBS volume id of each block-device mapping and asks EC2 for those volumes
        /// in one call. A volume becomes a device named after its mapping's device name, typed as
        /// "SATA " plus the volume type, with its size under the VolumeSize key. A gp2 volume of
        /// size 8 yields Type "SATA gp2" and VolumeSize "8".
        /// </summary>
        private List<VMRuntimeDeviceInfo> GetVmRuntimeDeviceInfos(Amazon.EC2.Model.Instance ins)
        {
            var result = new List<VMRuntimeDeviceInfo>();

            var volumeIds = new List<string>();
            var bdmVolumeIds = ins.BlockDeviceMappings.Select(obj => obj.Ebs.VolumeId).ToList();
            // With no block-device mappings, the volume query is skipped and an empty list is
            // returned.
            if (bdmVolumeIds.Count > 0)
            {
                volumeIds.AddRange(bdmVolumeIds);
                foreach (Volume volume in _awsClient.GetVolumesInfo(volumeIds))
                {
                    Dictionary<string, string> info = new Dictionary<string, string>() { { AwsConstants.VolumeSize, volume.Size.ToString() } };
                    result.Add(new VMRuntimeDeviceInfo()
                    {
                        Name = ins.BlockDeviceMappings.FirstOrDefault(obj => obj.Ebs.VolumeId == volume.VolumeId).DeviceName,
                        Type = $"SATA {volume.VolumeType}",
                        Information = info
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The state name is lower-cased before it is compared, so the two constants match only if
        /// they are lower-case. Any name that matches neither constant maps to Unknown.
        /// </summary>
        public static ResourceRuntimeState GetAwsVmRuntimeState(InstanceState awsVMState)
        {
            switch (awsVMState.Name.Value.ToLowerInvariant())
            {
                case AwsConstants.StatusRunning:
                    return ResourceRuntimeState.Running;
                case AwsConstants.StatusStopped:
                    return ResourceRuntimeState.Stopped;
                default:
                    return ResourceRuntimeState.Unknown;
            }
        }

        public List<VMInfoOut> GetHostVirtualMachines(int id, Query gridOptions = null)
        {
            throw new NotImplementedException();
        }

        public QueryResult<VMInfoOut> GetVirtualMachines(Query gridOptions, string vmNameFilter, string userAccountFilter, string businessUnitFilter)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Dummy
        public async Task<VMInfoOut> GetVirtualMachine(string subscriptionId, string resourceGroupName, string userName, int vmConfigId, string vmName)
        {
            return null;
        }

        public List<IVMConfigData> GetVMConfigs(string subscriptionId, string userName)
        {
            return null;
        }

        public VMCredentialsOut GetVMCreds(string subscriptionId, string userName, VMOperationInput vmOperationInput)
        {
            throw new NotImplementedException();
        }

        public ParamDef GetVMCustomCommandParameters(string subscriptionId, string userName, int commandId)
        {
            throw new NotImplementedException();
        }

        public ParamDef GetVMCustomCommandParameters(int commandId, bool isForUserInput)
        {
            throw new NotImplementedException();
        }

        public List<string> GetVMCustomProperties(string subscriptionId, string userName)
        {
            throw new NotImplementedException();
        }

        public List<string> GetVMCustomProperties()
        {
            throw new NotImplementedException();
        }

        public void ResetVirtualMachineState(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            throw new NotImplementedException();
        }

        public void ResetVirtualMachineState(DeleteVMConfigInput input)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies the resource-group change first, and stops there when that is all that was
        /// asked. Otherwise it checks the CPU and memory quota for the move, saves the new compute
        /// instance id, resizes the EC2 instance, closes the current usage row, and starts a new
        /// one. Any failure restores the old instance id and marks the call log failed before
        /// rethrowing.
        /// </summary>
        public async Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId, string userName, UpdateVMConfigInput input)
        {
            using (var vcRepo = VConnectRepoFactory.Create())
            {
                var vmConfigData = vcRepo.GetVMConfig(subscriptionId, input.VmConfigDataId);

                string logMessage = input.IsUpdateResourceGroupOnly
                    ? ApiConstants.OperationChangeResourceGroup : ApiConstants.OperationModify;

                var callLogRepo = new CallLogsRepository(vcRepo as VConnectDataContext);
                var callLog = callLogRepo.AddCallLog(subscriptionId, userName, logMessage, vmConfigData.VMName);
                // In the full path this change is stored by the SaveChanges before the EC2 call,
                // or by the one in the catch block.
                if (vmConfigData.ResourceGroupId != input.ResourceGroupId)
                    vmConfigData.ResourceGroupId = input.ResourceGroupId;

                if (input.IsUpdateResourceGroupOnly)
                {
                    callLogRepo.UpdateCallLog(callLog.TrackingId, false);
                    vcRepo.SaveChanges();
                    return new VMConfigDataInfo(vmConfigData);
                }

                // Kept so the catch block can restore the previous size if anything fails.
                int currentInstanceId = vmConfigData.ComputeInstanceId;

                var computeInstances = vcRepo.GetComputeInstances(ApiConstants.ComputeGroupVm);

                try
                {
                    SubscriptionQuotaUpdater.CheckCpuAndMemoryQuota(vcRepo, IsAdmin,
                        currentInstanceId, input.ComputeInstanceId, subscriptionId, computeInstances);

                    // Single throws when no instance, or more than one, has the requested id, and
                    // the catch then restores the old id.
                    IComputeInstanceData updatedComputeInstance = vcRepo.GetComputeInstances(c => c.Id == input.ComputeInstanceId)
                        .Single();

                    // Rejects an instance record defined with zero cores or zero memory before any
                    // change is saved.
                    if ((updatedComputeInstance.CPUCores == 0) || (updatedComputeInstance.MemoryMB == 0))
                        throw new SelbeLixOpError("CPU and Memory cannot be zero!");

                    vmConfigData.ComputeInstanceId = updatedComputeInstance.Id;
                    // Resolved before the save, so a name with no matching SDK field fails while
                    // the old id is still stored.
                    InstanceType instanceType = GetInstanceType(updatedComputeInstance.Name);
                    // The new instance id is saved before the EC2 call. If the call fails or
                    // returns a status outside 2xx, the catch reverts the id and saves again.
                    vcRepo.SaveChanges();
                    ModifyInstanceAttributeResponse response = await _awsClient.UpdateVirtualMachineSize(vmConfigData.UniqueId, instanceType);

                    if (!IsSuccessStatusCode(response.HttpStatusCode))
                        throw new SelbeLixOpError("Failed to update VM!!");

                    callLogRepo.UpdateCallLog(callLog.TrackingId, false);

                    #region Insert RawUsage
                    IRawUsageData lastRawUsage = vcRepo.GetLastRawUsage(vmConfigData.Id);

                    // The previous usage row's disk size is carried into the new row; without an
                    // earlier row it starts at 0.
                    long diskSizeMB = (lastRawUsage != null) ? lastRawUsage.DiskSizeMB : 0;

                    RawUsageData rawUsageData = new RawUsageData()
                    {
                        VMConfigId = vmConfigData.Id,
                        ComputeInstanceName = updatedComputeInstance.Name,
                        ComputeCores = updatedComputeInstance.CPUCores,
                        AllocatedCPUCores = updatedComputeInstance.CPUCores,
                        AllocatedMemoryMB = updatedComputeInstance.MemoryMB,
                        DiskSizeMB = diskSizeMB,
                        UsageStartTime = System.DateTime.UtcNow,
                        UsageEndTime = null
                    };

                    // Insert RawUsage after updating the current one with UsageStartTime and UsageEndTime 
                    VirtualMachinesService.UpdateLastRawUsageAndAddNew(vcRepo, rawUsageData);
                    #endregion

                    SubscriptionConfigUpdater.InvalidateVMConfigCache(vmConfigData.SubscriptionId);
                }
                catch (Exception ex)
                {
                    // Restores the previous size on the tracked config, and the SaveChanges below
                    // stores that rollback.
                    vmConfigData.ComputeInstanceId = currentInstanceId;
                    callLogRepo.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                    vcRepo.SaveChanges();
                    throw;
                }

                return new VMConfigDataInfo(vmConfigData);
            }
        }

        public Task<VMConfigDataInfo> UpdateVMConfig(UpdateVMConfigInput input)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses reflection to find a public static field of the SDK InstanceType class whose name
        /// equals strVal exactly. The compute instance Name must therefore be a field name such as
        /// "T2Micro". A name like "t2.micro" finds no field, GetField returns null, and GetValue
        /// then throws a NullReferenceException.
        /// </summary>
        private InstanceType GetInstanceType(string strVal)
        {
            object value = typeof(InstanceType).GetField(strVal).GetValue(this);
            return (InstanceType)value;
        }
        #endregion Dummy

        #region VM Operations
        /// <summary>
        /// Sends the power operation to EC2. On a 2xx reply it blocks until the instance reaches
        /// the expected state, updates the runtime cache, triggers a runtime refresh and returns
        /// success. Any other status refreshes the runtime data and returns a failure result
        /// instead of throwing.
        /// </summary>
        public async Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput vmOperationInput)
        {
            using (IVConnectRepository context = VConnectRepoFactory.Create())
            {
                CallLogsRepository callLogRepo = new CallLogsRepository(context as VConnectDataContext);
                ICallLogData callLog = callLogRepo.AddCallLog(subscriptionId, userName, vmOperationInput.Operation, vmOperationInput.VMName);
                IVMConfigData vmConfig = context.GetVMConfig(subscriptionId, vmOperationInput.VMConfigId);

                var response = _awsClient.VirtualMachineOp(vmConfig.UniqueId, vmOperationInput.Operation);

                if (IsSuccessStatusCode(response.HttpStatusCode))
                {
                    // Blocks the calling thread while it polls EC2; operations with no expected
                    // state return at once.
                    WaitForVmState(vmOperationInput.Operation, vmConfig.UniqueId);

                    // The cache update runs only after the wait, so the cached power state matches
                    // what EC2 reports.
                    VMRuntimeCache.UpdateRuntimeCacheForPowerOp(context, vmOperationInput.VMConfigId, vmOperationInput.Operation);

                    VMStatusUpdaterScheduledTask.TriggerRuntimeDataUpdateCache(VConnectRepoFactory, vmOperationInput.VMConfigId);
                    callLogRepo.UpdateCallLog(callLog.TrackingId, false);

                    var result = new VMOperationResultOut()
                    {
                        IsSuccess = true,
                        Message = string.Format("{0} executed successfully on VM '{1}' !", vmOperationInput.Operation, vmOperationInput.VMName),
                        Operation = vmOperationInput.Operation,
                        VMName = vmOperationInput.VMName
                    };

                    return result;
                }

                // On failure, runtime data is read again from the source so the cache shows the
                // VM's actual state.
                VMRuntimeDataFinder.FindVMRuntimeDataAndUpdateCache(VConnectRepoFactory, vmOperationInput.VMConfigId);
                callLogRepo.UpdateCallLog(callLog.TrackingId, true);

                return new VMOperationResultOut()
                {
                    IsSuccess = false,
                    Message = string.Format("{0} could not be executed on VM '{1}' !", vmOperationInput.Operation, vmOperationInput.VMName),
                    Operation = vmOperationInput.Operation,
                    VMName = vmOperationInput.VMName
                };
            }
        }

        public async Task<VMOperationResultOut> VMPowerOperation(VMOperationInput vmOperationInput)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps power-on and restart to Running and power-off to Stopped, using case-insensitive
        /// names; any other operation returns at once. Each pass checks the state, then the
        /// deadline, then sleeps 2 seconds. A power-off that never stops is checked about 300 times
        /// before the error is thrown.
        /// </summary>
        private void WaitForVmState(string operation, string vmUniqueId)
        {
            InstanceStateName expectedState = null;

            if (operation.Equals(ApiConstants.PowerOnOperation, StringComparison.OrdinalIgnoreCase))
                expectedState = InstanceStateName.Running;
            else if (operation.Equals(ApiConstants.PowerOffOperation, StringComparison.OrdinalIgnoreCase))
                expectedState = InstanceStateName.Stopped;
            else if (operation.Equals(ApiConstants.RestartOperation, StringComparison.OrdinalIgnoreCase))
                expectedState = InstanceStateName.Running;

            if (expectedState == null)
                return;

            bool isInExpectedState = false;
            // A VM that never gets there (a start that fails back to stopped, say) fails the
            // operation after ten minutes, the time a platform script is given, instead of
            // holding the call forever.
            DateTime deadline = DateTime.UtcNow.AddMinutes(10);
            while (!isInExpectedState)
            {
                if (_awsClient.GetVirtualMachineById(vmUniqueId).State.Name == expectedState)
                    isInExpectedState = true;

                if (!isInExpectedState && DateTime.UtcNow > deadline)
                    throw new SelbeLixOpError(string.Format("VM '{0}' did not reach the state '{1}' within ten minutes.", vmUniqueId, expectedState));

                if (!isInExpectedState)
                    Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Admin entry point that loads the command definition and runs it as a script under the
        /// user name "Admin". The called method opens a second repository of its own.
        /// </summary>
        public CustomCommandResultOut ExecuteVMCustomCommand(VMCustomCommandInput input)
        {
            using (IVConnectRepository context = VConnectRepoFactory.Create())
            {
                IResourceCommandData customCommand = context.GetResourceCommand(input.CommandId);
                return ExecuteVMCustomCommandAsScript(input.SubscriptionId, "Admin", input, customCommand);
            }
        }

        /// <summary>
        /// Logs the call, loads the VM and its platform connection, and finalizes the parameters
        /// against the command definition. It then checks quota, builds the AWS script command with
        /// the configured scripts folder, and runs it synchronously. A failed script is thrown
        /// inside the try, so the catch marks the call log failed. On success the call log is
        /// closed and disk usage is updated from the command and parameters.
        /// </summary>
        public CustomCommandResultOut ExecuteVMCustomCommandAsScript(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand)
        {
            using (IVConnectRepository context = VConnectRepoFactory.Create())
            {
                CallLogsRepository callLogRepo = new CallLogsRepository(context as VConnectDataContext);
                ICallLogData callLog = callLogRepo.AddCallLog(subscriptionId, userName, customCommand.DisplayName, input.VMName);
                IVMConfigData vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);
                IConnectionData connection = context.GetPlatformConnection(vmConfig.ConnectionId);
                ParameterValues paramValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(input, customCommand.ParamDefJson, customCommand.IsEncrypted);

                try
                {
                    new SubscriptionQuotaUpdater(context).CheckQuota(subscriptionId, paramValues, customCommand.DisplayName, IsAdmin, vmConfig.Id);
                    IAdditionalConfigSettings additionalSettings = context.GetAdditionalSettings();

                    ExecuteAwsCustomCommand awsCustomCommand = new ExecuteAwsCustomCommand(subscriptionId, connection,
                        vmConfig.UniqueId, customCommand.ScriptPath, paramValues, additionalSettings.ScriptsFolder);

                    // Logs the script after parameter processing, so the logged text is exactly
                    // what will run.
                    if (IsLogScript)
                    {
                        string scriptForLog = awsCustomCommand.GetProcessedScript();
                        EventLogLogger.LogInfo("Executing custom command script: {0}", scriptForLog);
                    }

                    VSphereClientResult result = VMProvisionExtensions.ExecuteScriptOperation(VConnectRepoFactory, awsCustomCommand, null, null);

                    CustomCommandResultOut commandResult = new CustomCommandResultOut();
                    commandResult.IsSuccess = result.IsSuccess;
                    commandResult.Message = result.Message;
                    commandResult.Result = result.Result;
                    commandResult.ResultJson = result.ResultJson;

                    // The result object is already filled, but on failure only its message travels
                    // on inside the thrown error.
                    if (!result.IsSuccess)
                        throw new SelbeLixOpError("Custom command failed: " + result.Message);

                    callLogRepo.UpdateCallLog(callLog.TrackingId, false);
                    RawUsageHelper.UpdateRawUsageForDiskOperations(context, vmConfig, customCommand.CommandId, paramValues);

                    return commandResult;
                }
                catch (Exception ex)
                {
                    callLogRepo.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                    throw new SelbeLixOpError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Queues the command instead of running it. It finalizes and quota-checks the parameters,
        /// protects the secure values, and builds the operation items. The deployment is then
        /// stored through the VConnect repository, and a success result is returned carrying the
        /// deployment id and no command output.
        /// </summary>
        public CustomCommandResultOut ExecuteVMCustomCommandAsOperationTemplate(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand)
        {
            CustomCommandResultOut commandResult;

            using (IVConnectRepository context = VConnectRepoFactory.Create())
            {
                ParameterValues paramValues = VirtualMachineInfoMapper.GetFinalizedParamDefValues(input, customCommand.ParamDefJson, customCommand.IsEncrypted);
                IVMConfigData vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);

                new SubscriptionQuotaUpdater(context).CheckQuota(subscriptionId, paramValues, customCommand.DisplayName, IsAdmin, input.VMConfigId);
                context.GetDefaultResourceGroup(subscriptionId);

                string operationTemplatesDir = context.GetOperationTemplatesDir(customCommand.ConnectionId, ConnectionTypeEnum.Aws);
                string scriptPath = customCommand.ScriptPath;

                // Secure values are protected before they are stored with the deployment
                if (paramValues != null && paramValues.Values != null)
                {
                    foreach (ParamVal paramVal in paramValues.Values)
                    {
                        // Only non-empty secure-string values are protected, and they are changed
                        // in place, so the deployment stores the protected text. Whatever runs the
                        // command must unprotect it with the same purpose string.
                        if (paramVal.Type == Parameter.SecureStringType && !string.IsNullOrEmpty(paramVal.Value))
                        {
                            paramVal.Value = DataProtector.Protect(paramVal.Value, "CustomCommandParams");
                        }
                    }
                }

                List<OperationTemplateItem> templateItems = new List<OperationTemplateItem>();

                // The main item carries the subscription, connection, command id and script path
                // as string parameters.
                OperationTemplateItem commandItem = new OperationTemplateItem()
                {
                    Name = "ExecuteCustomCommand",
                    Desc = customCommand.DisplayName,
                    Label = customCommand.DisplayName,
                    MaxRetryAttempts = 1,
                    Type = OperationTemplateItemType.Operation,
                    Provider = "AwsCustomCommandProvider"
                };
                commandItem.Params.AddOrUpdate("SubscriptionId", subscriptionId);
                commandItem.Params.AddOrUpdate("ConnectionId", customCommand.ConnectionId.ToString());
                commandItem.Params.AddOrUpdate("ConnectionType", customCommand.ConnectionType.ToString());
                commandItem.Params.AddOrUpdate("CommandId", customCommand.CommandId.ToString());
                commandItem.Params.AddOrUpdate("ScriptPath", customCommand.ScriptPath);
                templateItems.Add(commandItem);

                // The match is exact and case-sensitive on the display name. Only these three disk
                // commands get a follow-up item that updates raw usage for the VM.
                if (new[] { "Add Disk", "Expand Disk", "Delete Disk" }.Contains(customCommand.DisplayName))
                {
                    OperationTemplateItem rawUsageItem = new OperationTemplateItem()
                    {
                        Name = "UpdateRawUsage",
                        Desc = customCommand.DisplayName,
                        Label = "Update usage for " + customCommand.DisplayName,
                        MaxRetryAttempts = 1,
                        Type = OperationTemplateItemType.Operation,
                        Provider = "AwsCustomCommandProvider"
                    };
                    rawUsageItem.Params.AddOrUpdate("SubscriptionId", subscriptionId);
                    rawUsageItem.Params.AddOrUpdate("ConnectionId", customCommand.ConnectionId.ToString());
                    rawUsageItem.Params.AddOrUpdate("VMConfigId", input.VMConfigId.ToString());
                    templateItems.Add(rawUsageItem);
                }

                // Both the item list and the script path go into the template together with the
                // protected parameters and the EC2 instance id.
                IDeploymentData deploymentData = new AwsCustomCommandOperationTemplate(subscriptionId, userName,
                    customCommand.ConnectionId, customCommand.ConnectionType.ToString(), customCommand.DisplayName,
                    vmConfig.VMName, input.VMConfigId, customCommand.CommandId, paramValues, true, templateItems,
                    operationTemplatesDir, scriptPath, vmConfig.UniqueId).GetDeploymentData();

                DeploymentData deployment = context.Deployments.Add(new DeploymentData(deploymentData));
                context.SaveChanges();

                // The message is built after SaveChanges, so it reads the deployment id the saved
                // entity carries.
                string message = string.Format("Command has been queued for execution (deployment {0})", deployment.DeploymentId);
                commandResult = new CustomCommandResultOut()
                {
                    IsSuccess = true,
                    Message = message,
                    Result = null,
                    ResultJson = null
                };
            }

            return commandResult;
        }

        public byte[] GetScreenShot(string subscriptionId, ScreenshotInput input)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the script path and parameters for the requested disk operation and runs the AWS
        /// script with no scripts folder. A failed run becomes an error naming the operation and
        /// the script's message. On success the details of the typed result are returned. There is
        /// no await, so the method finishes synchronously.
        /// </summary>
        public async Task<VMDiskOperationResult> VMDiskOperation(string subscriptionId, AwsVMDiskOperationInput input,
            IConnectionData pc, IVMConfigData vmConfig)
        {
            var operationParams = GetVMDiskOperationInput(input);

            ExecuteAwsCustomCommand awsVmDiskOperation = new ExecuteAwsCustomCommand(
                subscriptionId, pc, vmConfig.UniqueId, operationParams.ScriptPath,
                operationParams.ParamValues, null);

            if (IsLogScript)
            {
                string scriptForLog = awsVmDiskOperation.GetProcessedScript();
                EventLogLogger.LogInfo(AwsMessages.RunningScript, scriptForLog);
            }

            var result = ScriptExecutionHelper.ExecuteScriptOperation
                <OnVMDiskOperationResult>(VConnectRepoFactory, awsVmDiskOperation, null, null);

            if (!result.IsSuccess)
            {
                string errMsg = string.Format(AwsMessages.OpError, input.DiskOperation, result.Message);
                throw new SelbeLixOpError(errMsg);
            }

            VMDiskOperationResult awsOpResult = result.GetResult<OnVMDiskOperationResult>().Details;

            return awsOpResult;
        }

        #endregion

        #region AWS PS Routines
        /// <summary>
        /// Formats the script path from the disk-ops file and the operation name, which is used
        /// twice, and then adds the parameters the operation needs. ExpandDisk with size 20 and
        /// name "data1" yields DiskSize "20" followed by DiskName "data1". An unknown operation
        /// throws after the path has been formatted.
        /// </summary>
        private VMDiskOperationParams GetVMDiskOperationInput(AwsVMDiskOperationInput input)
        {
            string operation = input.DiskOperation;

            List<ParamVal> paramVals = new List<ParamVal>();

            // Operation names differ.
            string scriptPath = string.Format(AwsConstants.VMDiskOpsScriptPath,
                AwsConstants.VMDiskOpsFile, operation, operation);

            switch (operation)
            {
                case AwsOperations.AddDisk:
                    paramVals.Add(new ParamVal("DiskName", input.DiskName, "string"));
                    paramVals.Add(new ParamVal("DiskSize", input.DiskSize.ToString(), "int"));
                    paramVals.Add(new ParamVal("DiskStorageFormat", input.DiskStorageFormat, "string"));
                    break;

                case AwsOperations.ExpandDisk:
                    paramVals.Add(new ParamVal("DiskSize", input.DiskSize.ToString(), "int"));
                    paramVals.Add(new ParamVal("DiskName", input.DiskName, "string"));
                    break;

                case AwsOperations.DeleteDisk:
                    paramVals.Add(new ParamVal("DiskName", input.DiskName, "string"));
                    break;

                default:
                    throw new SelbeLixOpError("Invalid disk operation: " + input.DiskOperation);
            }

            VMDiskOperationParams resultVals = new VMDiskOperationParams
            {
                ScriptPath = scriptPath,
                ParamValues = new ParameterValues { Values = paramVals }
            };

            return resultVals;
        }
        #endregion

        /// <summary>
        /// Treats the full 2xx range as success, both ends included: 200 and 204 pass, while 199
        /// and 304 fail.
        /// </summary>
        private static bool IsSuccessStatusCode(HttpStatusCode code)
        {
            int statusCode = (int)code;
            return ((statusCode >= 200) && (statusCode <= 299));
        }
    }
}
