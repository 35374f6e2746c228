/*
 * Resolves a VM's runtime data from vCenter and records it in the repository and the runtime
 * cache. A managed object reference taken from cached runtime data is tried first, and the VM name
 * is the fallback. On success, the runtime data is refreshed in the database and the cache. On a
 * "removed from parent" error, the result goes to VMNotFoundHandler, and the power state is set to
 * Unknown if the handler declines it. Every other outcome after the initial property check,
 * including exceptions caught here, removes the VM from the runtime cache and returns null.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SimpleClient;
using SimpleClient.Providers;
using SelbeLix.VMware.VimClient.Result;
using System;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    internal class VmwareVmRuntimeDataFinder
    {
        public static IVMRuntimeData TryFindVMRuntimeDataAndUpdateCache(IVConnectRepositoryFactory vConnectRepositoryFactory,
            IVConnectRepository vConnectRepository, IVMConfigData vmConfig, PlatformConnectionData platformConnection)
        {
            // Bails out only when both the unique id and the Mor vmid are empty; either one alone
            // is enough to continue. This early return leaves the cache untouched.
            if (string.IsNullOrEmpty(vmConfig.GetCustomProperty(CustomPropertyConstants.VMUniqueId)) &&
                string.IsNullOrEmpty(vmConfig.GetCustomProperty(CustomPropertyConstants.VMMorVmid)))
            {
                return null;
            }

            // Staying null means no lookup has succeeded in returning a result yet; the fallback
            // check below relies on that.
            VSphereClientResult vMInfoResult = null;
            var vsphereConnectionData = new VSphereConnectionData(platformConnection);
            try
            {
                var vsphereInfraData = new VMwareVMLocation(vmConfig, vConnectRepository.GetSubscriptionData(vmConfig.SubscriptionId));
                var vsphereClient = new VSphereClient(vsphereConnectionData, vsphereInfraData, null);

                // Cached runtime data is the only source of the Mor used for the fast lookup;
                // without it, the name lookup is used directly.
                var runetimeData = VMRuntimeCache.TryGetVMRunTimeDataFromCache(vConnectRepositoryFactory, vmConfig);

                if (runetimeData != null && !string.IsNullOrEmpty(runetimeData.GetCustomProperty(CustomPropertyConstants.VMMorVmid)))
                {
                    vMInfoResult = vsphereClient.GetVMInfoWithMOR(runetimeData.GetCustomProperty(CustomPropertyConstants.VMMorVmid), false);
                }
                // Falls back to lookup by name when no Mor lookup ran, or when it failed without
                // any result object. A failure that carries a result, such as an error result, is
                // kept and not retried by name.
                if (vMInfoResult == null || (
                    !vMInfoResult.IsSuccess && vMInfoResult.Result == null))
                {
                    vMInfoResult = vsphereClient.GetVMInfo(vmConfig.VMName, null, false);
                }

                if (vMInfoResult != null)
                {
                    if (vMInfoResult.IsSuccess)
                    {
                        return UpdateVMRuntimeDataAndUpdateCache(vConnectRepository, vmConfig, vMInfoResult);
                    }
                    else
                    {
                        // Only an error result flagged IsVMRemovedFromParent gets special
                        // handling; other failures go straight to cache removal below.
                        var vmInfoError = vMInfoResult.GetResult<VMInfoErrorResult>();
                        if (vmInfoError != null && vmInfoError.IsVMRemovedFromParent)
                        {
                            EventLogLogger.LogWarning(
                                    "Virtual machine name was found in destination cluster \"{0}\", " +
                                    "but with a different mor value.  This indicates that a virtual machine from a " +
                                    "different cluster was helf on recources for this cluster.  " + 
                                    "Automatite deployment should have cleaned up these resources before. {1}",
                                    vmConfig.VMName, vMInfoResult.Message);
                            
                            //There is some other VM with this name.
                            var destClusterHandler = new VMNotFoundHandler(vsphereConnectionData, vsphereInfraData, null);
                            // A false return means the handler did not resolve the VM, so the
                            // cached power state becomes Unknown. In both cases execution
                            // continues to the cache removal below.
                            if (!destClusterHandler.Handle(vmConfig, vMInfoResult, vConnectRepository))
                            {
                                VMRuntimeCache.UpdateRuntimePowerStateInCache(vConnectRepository, vmConfig.Id, ResourceRuntimeState.Unknown);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged by message only and swallowed, so the caller sees null
                // instead of an error.
                EventLogLogger.LogWarning("Error while accessing virtual machine in vCenter for \"{0}\": {1}", vmConfig.VMName, ex.Message);
            }

            VMRuntimeCache.RemoveVMFromRuntimeCache(vConnectRepositoryFactory, vmConfig);
            return null;
        }

        /// <summary>
        /// Applies a successful vSphere result: it resets a validation-failed config and then
        /// writes the runtime data to the database and the cache.
        /// </summary>
        private static IVMRuntimeData UpdateVMRuntimeDataAndUpdateCache(IVConnectRepository vConnectRepository,
            IVMConfigData vmConfig, VSphereClientResult vMInfoResult)
        {
            var vmInfo = vMInfoResult.GetResult<VMInfo>();

            // A config left in Error by a failed validation is set back to Created once
            // vSphere finds the VM.
            if (vmConfig.CurrentState == ResourceConfigState.Error
                && vmConfig.OperationStatus == ResourceConfigOperationStatus.ValidationFailed)
            {
                vmConfig.CurrentState = ResourceConfigState.Created;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Passed;
                // Records the successful operation on the config alongside the state change above.
                vConnectRepository.UpdateVMConfigLastOperation(vmConfig, "",null,null,"Operation success",null);
            }
            // Update Runtime Data in both db and cache

            var runtimeData = VirtualMachinesService.UpdateVMRuntimeData(vConnectRepository, vmInfo, vmConfig);
            VMRuntimeCache.UpdateRuntimeDataInCache(vConnectRepository, vmConfig.Id, runtimeData);
            // A single SaveChanges persists both the config reset and the runtime data update.
            vConnectRepository.SaveChanges();
            return runtimeData;
        }
    }
}
