/*
 * Handles per-VM requests for a subscription: building an RDP file, switching power state and
 * running disk scripts. DownloadRDP and VMPowerOperation each open their own repository context
 * from the injected factory, add a call log entry, and resolve the VM through
 * GetVirtualMachineDetails, which also enforces subscription ownership. They then close the log
 * entry and rethrow any exception as SelbeLixOpError. VMDiskOperation instead works on a context
 * supplied by the caller and runs a PowerShell script chosen by GetDiskOperationParams. Power
 * requests read the cached or stored runtime state first, so a VM already in the requested state
 * is not touched.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using System.Linq;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.Common;
using Constants = SelbeLix.WAP.Common.Constants;


namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class VSphereOperationsService : AbstractService
    {
        /// <summary>
        /// Read once when the type is initialised; when true, VMDiskOperation logs the fully
        /// processed script before running it.
        /// </summary>
        static readonly bool _isLogDebug = Utils.IsLogScript;

        private readonly IVConnectRepositoryFactory _vConnectRepositoryFactory;
        /// <summary>
        /// isAdmin goes to the base class and comes back as IsAdmin, which decides whether
        /// GetVirtualMachineDetails filters the VM lookup by the caller's subscription.
        /// </summary>
        public VSphereOperationsService(IVConnectRepositoryFactory vConnectRepositoryFactory, bool isAdmin)
            : base(isAdmin)
        {
            _vConnectRepositoryFactory = vConnectRepositoryFactory;

        }
        /// <summary>
        /// Returns the message produced by the OnCreateRDPFile script on success. The address
        /// written into the file is chosen in this order: an explicit SelectedIpAddress, then the
        /// runtime IP (cache first, database second), then the VM name. For example, with no
        /// selected address and no runtime record, the VM name is used.
        /// </summary>
        public string DownloadRDP(string subscriptionId, string userName, DownloadRDPInput input)
        {            
            // Check the validity of subscription Id 
            AssertSubscriptionId(subscriptionId);

            using (var dataContext = _vConnectRepositoryFactory.Create())
            {
                var callLogsRepository = new CallLogsRepository((VConnectDataContext)dataContext);
                // The entry is added before the try block so that the catch handler can always
                // update it; an exception thrown by AddCallLog itself is not logged.
                ICallLogData logData = callLogsRepository.AddCallLog(subscriptionId, userName, CallLogOperationNames.DownloadRDP, input.VMName);

                try
                {
                    // For non-admin callers this already throws UnauthorizedAccessException on a
                    // subscription mismatch. The catch block below turns it into SelbeLixOpError.
                    var vmDetails = GetVirtualMachineDetails(dataContext, input.VMConfigId, IsAdmin, subscriptionId);
                    string serverAddress;
                    // Search VM Run time details for specifed VM Config ID
                    IVMRuntimeData vmRuntimeData = VMRuntimeCache.TryGetVMRuntimeData(_vConnectRepositoryFactory, input.VMConfigId);
                    // If VMRuntimeData Cache is null try to get value from database
                    if (vmRuntimeData == null)
                        vmRuntimeData = dataContext.VMRuntimeDatas.FirstOrDefault(x => x.VMConfigDataId == input.VMConfigId);

                    if (string.IsNullOrEmpty(input.SelectedIpAddress))
                    {
                        serverAddress = vmRuntimeData != null && !string.IsNullOrEmpty(vmRuntimeData.IpAddress)
                            ? vmRuntimeData.IpAddress
                            : vmDetails.VMName;
                    }
                    else
                    {
                        serverAddress = input.SelectedIpAddress;
                    }

                    // For admin callers GetVirtualMachineDetails adopts the VM's own subscription,
                    // so this comparison against the caller's id is what still restricts admins to
                    // VMs of the subscription in the request.
                    if (subscriptionId != vmDetails.SubscriptionId)
                        throw new SelbeLixOpError("Subscription Id is NOT matching." + subscriptionId);

                    var scriptExtention = new OnCreateRDPFile(vmDetails.Connection, vmDetails, serverAddress);
                    // The script runs against the same dataContext that holds the call log entry.
                    var result = VMProvisionExtensions.Execute(dataContext, scriptExtention);

                    if (result.IsSuccess)
                    {
                        callLogsRepository.UpdateCallLog(logData.TrackingId, false);
                        return result.Message;
                    }

                    throw new SelbeLixOpError("Cannot create RDP file. Reason: " + result.Message);
                }
                catch (Exception e)
                {
                    // Any failure, including an ownership mismatch, is recorded on the call log
                    // before being rethrown as SelbeLixOpError, which carries only the message.
                    callLogsRepository.UpdateCallLog(logData.TrackingId, true, e.Message);
                    throw new SelbeLixOpError(e.Message);
                }
            }


        }

        /// <summary>
        /// Flow: resolve VM, demo-mode shortcut, fill a missing resource pool, load runtime state,
        /// skip if already in state, otherwise call vSphere and refresh the runtime cache. Only
        /// exceptions are converted to SelbeLixOpError. Missing runtime data and a failed vSphere
        /// call come back as a result with IsSuccess false.
        /// </summary>
        public VMOperationResultOut VMPowerOperation(string subscriptionId, string userName, VMOperationInput vmOperationInput)
        {
            // Check the validity of subscription Id 
            AssertSubscriptionId(subscriptionId);
            VirtualMachineDetails vmDetails;

            using (var dataContext = _vConnectRepositoryFactory.Create())
            {
                var callLogsRepository = new CallLogsRepository((VConnectDataContext)dataContext);
                ICallLogData logData = callLogsRepository.AddCallLog(
                    subscriptionId, userName, vmOperationInput.Operation, vmOperationInput.VMName);

                try
                {
                    vmDetails = GetVirtualMachineDetails(dataContext, vmOperationInput.VMConfigId, IsAdmin, subscriptionId);
                    var vSpherConnection = vmDetails.Connection;
                    // In demo mode no vSphere or runtime lookup happens, and success is reported
                    // for any operation.
                    if (Utils.IsDemoMode)
                    {
                        callLogsRepository.UpdateCallLog(logData.TrackingId, true);
                        return new VMOperationResultOut()
                        {
                            IsSuccess = true,
                            Message = Constants.SUCCESS_RESULT,
                            VMName = vmDetails.VMName,
                        };
                    }

                    // When the VM's details carry no resource pool, the subscription's pool is
                    // used instead, and SaveChanges is called before the vSphere client is built
                    // from vmDetails.
                    if (string.IsNullOrEmpty(vmDetails.ResourcePoolName))
                    {
                        var subscriptionData = dataContext.GetSubscriptionData(vmDetails.SubscriptionId);
                        vmDetails.ResourcePoolName = subscriptionData.ResourcePoolName;
                        dataContext.SaveChanges();
                    }

                    // Looks the runtime record up and refreshes the cache. Without it the current
                    // power state is unknown, so the request ends here with IsSuccess false rather
                    // than an exception.
                    IVMRuntimeData vmRuntimeData = VMRuntimeDataFinder.FindVMRuntimeDataAndUpdateCache(_vConnectRepositoryFactory, vmOperationInput.VMConfigId);
                    if (vmRuntimeData == null)
                    {
                        callLogsRepository.UpdateCallLog(logData.TrackingId, true);
                        return new VMOperationResultOut()
                        {
                            HostServerUrl = vSpherConnection.HostServerUrl,
                            IsSuccess = false,
                            Message = "VMRuntimeRecord is NOT available for VMConfigId: ",
                            VMName = vmDetails.VMName,
                        };
                    }
                    // Execute operation if not already in the state
                    if (SimpleClient.VSphereClient.IsAlreadyInState(vmOperationInput.Operation, GetVirtualMachinePowerState(vmRuntimeData.RuntimePowerState)))
                    {
                        callLogsRepository.UpdateCallLog(logData.TrackingId, true);
                        return new VMOperationResultOut()
                        {
                            HostServerUrl = vSpherConnection.HostServerUrl,
                            IsSuccess = true,
                            Message = Constants.SUCCESS_RESULT,
                            VMName = vmDetails.VMName,
                        };
                    }

                    // Only reached when the mapped runtime state differs from the one the
                    // operation asks for.
                    var vSphereClient = new SimpleClient.VSphereClient(vSpherConnection, vmDetails.Location);
                    var result = vSphereClient.DoPowerOps(vmDetails.VMName, vmDetails.VMUniqueId, vmOperationInput.Operation);
                    // Unlike the early returns, this result takes VMName from the input rather
                    // than from the stored VM record, and HostName is left empty.
                    var resultOut = new VMOperationResultOut
                    {
                        HostName = string.Empty,
                        HostServerUrl = vmDetails.Connection.HostServerUrl,
                        IsSuccess = result.IsSuccess,
                        Message = result.Message,
                        Operation = vmOperationInput.Operation,
                        VMName = vmOperationInput.VMName
                    };

                    if (result.IsSuccess)
                    {
                        // On success the cache is first set from the requested operation so that
                        // readers see the new state at once. A runtime refresh for this VM is then
                        // triggered to replace it with real data.
                        VMRuntimeCache.UpdateRuntimeCacheForPowerOp(dataContext, vmOperationInput.VMConfigId, vmOperationInput.Operation);
                        VMStatusUpdaterScheduledTask.TriggerRuntimeDataUpdateCache(_vConnectRepositoryFactory, vmOperationInput.VMConfigId);
                        callLogsRepository.UpdateCallLog(logData.TrackingId, false);
                    }
                    else
                    {
                        // On failure the actual runtime state is re-read to refresh the cache; the
                        // returned record is not used here.
                        VMRuntimeDataFinder.FindVMRuntimeDataAndUpdateCache(_vConnectRepositoryFactory, vmOperationInput.VMConfigId);
                        callLogsRepository.UpdateCallLog(logData.TrackingId, true);
                    }

                    return resultOut;
                }
                catch (Exception e)
                {
                    callLogsRepository.UpdateCallLog(logData.TrackingId, true, e.Message);
                    throw new SelbeLixOpError(e.Message);
                }
            }
        }

        /// <summary>
        /// Maps the stored runtime state to the vSphere enum used by IsAlreadyInState. Running
        /// becomes poweredOn and Suspended becomes suspended. Stopped and every other value fall to
        /// poweredOff, so an unlisted state is treated as off.
        /// </summary>
        private Vim25Api.VirtualMachinePowerState GetVirtualMachinePowerState(ResourceRuntimeState state)
        {
            switch (state)
            {
                case ResourceRuntimeState.Running:
                    return Vim25Api.VirtualMachinePowerState.poweredOn;
                case ResourceRuntimeState.Suspended:
                    return Vim25Api.VirtualMachinePowerState.suspended;
                case ResourceRuntimeState.Stopped:
                default:
                    return Vim25Api.VirtualMachinePowerState.poweredOff;
            }
        }


        /// <summary>
        /// Admin path: Single throws if no VM config, or more than one, has this id, and the VM's
        /// own subscription replaces the argument, so the ownership check below passes. Non-admin
        /// path: the lookup is scoped by subscription, and the check throws
        /// UnauthorizedAccessException if the record's subscription still differs. The result
        /// combines the config record, helper-derived pool and folder data, and the vSphere
        /// connection found by the helper's ConnectionId.
        /// </summary>
        public static VirtualMachineDetails GetVirtualMachineDetails(IVConnectRepository context, int vmConfigId, bool isAdmin, string subscriptionId)
        {
            IVMConfigData vmConfigData;
            if (isAdmin)
            {
                vmConfigData = context.VMConfigDatas.Single(x => x.Id == vmConfigId);
                subscriptionId = vmConfigData.SubscriptionId;
            }
            else
            {
                vmConfigData = context.GetVMConfig(subscriptionId, vmConfigId);
            }
            if (vmConfigData.SubscriptionId != subscriptionId)
            {
                throw new UnauthorizedAccessException();
            }
            VirtualMachineDetailsHelper vmDetails = VirtualMachineDetailsHelper.GetVMDetails(vmConfigData);
            var vConnectionData = context.GetVSphereConnection(vmDetails.ConnectionId);

            var details = new VirtualMachineDetails()
            {
                VMUniqueId = vmConfigData.UniqueId,
                VMName = vmConfigData.VMName,
                VMConfigId = vmConfigData.Id,
                SubscriptionId = vmConfigData.SubscriptionId,
                ResourcePoolName = vmDetails.ResourcePoolName,
                FolderName = vmDetails.FolderName,
                RootFolderPath = vmDetails.RootFolderPath,
                Connection = vConnectionData
            };
            return details;
        }
        /// <summary>
        /// The work runs synchronously and the result is wrapped in an already completed Task.
        /// Validation and script failures therefore throw from the call itself, not from the
        /// returned task. The caller owns and disposes context, while script execution uses the
        /// service's own repository factory.
        /// </summary>
        public Task<VMDiskOperationResult> VMDiskOperation(string subscriptionId, VCenterVMDiskOperationInput input, IVConnectRepository context)
        {
            AssertSubscriptionId(subscriptionId);
            VirtualMachineDetails vmDetails = GetVirtualMachineDetails(context, input.VMConfigId, IsAdmin, subscriptionId);
            IVSphereConnectionData vmSphereConnection = vmDetails.Connection;

            VMDiskOperationParams operationParams = GetDiskOperationParams(input);
            // Script path and parameter values come from GetDiskOperationParams; the last argument
            // is passed as null.
            var runAction = new ExecuteCustomCommand(vmSphereConnection, vmDetails, operationParams.ScriptPath, operationParams.ParamValues, null);
            if (_isLogDebug)
            {
                var script = runAction.GetProcessedScript();
                EventLogLogger.LogInfo("Script to execute: ProcessedScript: \n {0}", script);
            }

            // A result with IsSuccess false is turned into SelbeLixOpError naming the requested
            // operation. On success, the Details of the typed OnVMDiskOperationResult are
            // returned.
            var executionTaskResult = ScriptExecutionHelper.ExecuteScriptOperation<OnVMDiskOperationResult>(_vConnectRepositoryFactory, runAction);
            if (!executionTaskResult.IsSuccess)
                throw new SelbeLixOpError(string.Format("Disk operation {0} has failed. Reason: {1}", input.DiskOperation, executionTaskResult.Message));

            return Task.FromResult<VMDiskOperationResult>(executionTaskResult.GetResult<OnVMDiskOperationResult>().Details);
        }

        /// <summary>
        /// The operation name appears twice in the script path. For example, "Extend" gives
        /// VMware\DiskOperation\Extend-Disk-Extend.ps1. Matching is exact and case-sensitive, so
        /// "extend" or any other name reaches the default branch and throws.
        /// </summary>
        private VMDiskOperationParams GetDiskOperationParams(VCenterVMDiskOperationInput input)
        {
            string operType = input.DiskOperation;

            var paramValues = new List<ParamVal>();
            var scriptPath = string.Format("{0}\\DiskOperation\\{1}-Disk-{2}.ps1", "VMware", operType, operType);
            switch (operType)
            {
                case "Extend":
                    // Extend sends DiskSize as the number SizeDiffMB and DiskStorageFormat as
                    // ExtendDS. It sends no disk identifier.
                    paramValues.Add(new ParamVal("SizeDiffMB", input.DiskSize.ToString(), Parameter.NumberType));
                    paramValues.Add(new ParamVal("ExtendDS", input.DiskStorageFormat, Parameter.StringType));
                    break;
                case "Shrink":
                    // Shrink sends the same size difference plus DiskName as the DiskNumber
                    // string.
                    paramValues.Add(new ParamVal("SizeDiffMB", input.DiskSize.ToString(), Parameter.NumberType));
                    paramValues.Add(new ParamVal("DiskNumber", input.DiskName, Parameter.StringType));
                    break;
                case "Recreate":
                    // Recreate needs only the disk identifier, taken from DiskName.
                    paramValues.Add(new ParamVal("DiskNumber", input.DiskName, Parameter.StringType));
                    break;
                default:
                    throw new SelbeLixOpError("Unknown diskoperation request. DiskOperation:" + input.DiskOperation);

            }

            // Pairs the script path with the collected values; ScriptExecutionHelper receives them
            // through the ExecuteCustomCommand built in VMDiskOperation.
            var diskOperationParams = new VMDiskOperationParams()
            {
                ScriptPath = scriptPath,
                ParamValues = new ParameterValues() { Values = paramValues }
            };
            return diskOperationParams;
        }
    }
}
