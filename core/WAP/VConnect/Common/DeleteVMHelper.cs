/*
 * Finishes a VM deletion. PostVMDelete marks the VM config Removed with a Succeeded status,
 * records the last usage time, saves, and releases the VM's pool IP. If runtime data is supplied
 * and the VM reads as Removed, it also takes the VM out of backup schedules, but only when a
 * backup feature is licensed. It returns the status message it was given, with null turned into an
 * empty string.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Backups;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Compute;
using System;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Service.Backups;

namespace SelbeLix.WAP.VConnect.Common
{
    public class DeleteVMHelper
    {
        public DeleteVMHelper()
        {

        }

        /// <summary>
        /// Clear the IP assignment
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="vmRuntimeData"></param>
        /// <param name="deleteVmMessage"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public string PostVMDelete(
              IVMConfigData vm
            , IVMRuntimeData vmRuntimeData
            , string deleteVmMessage
            , IVConnectOpsProviderRepository context)
        {
            // A null message becomes empty, so both the stored status and the return value are
            // non-null.
            var statusMessage = deleteVmMessage ?? string.Empty;
            vm.UpdateStatus(context, statusMessage,
                ResourceConfigOperationStatus.Succeeded,
                ResourceConfigState.Removed, false);
            VirtualMachinesService.UpdateLastRawUsage(context, vm.Id, DateTime.UtcNow);
            // This save comes before DeAllocateIP, so the Removed state and usage time are saved
            // ahead of the IP release.
            context.SaveChanges();

            IpAddressPoolsService.DeAllocateIP(context, vm.Id);

            // CurrentState is read as it stands after UpdateStatus; with no runtime data, no
            // backup cleanup is done.
            if ((vm.CurrentState == ResourceConfigState.Removed) && (vmRuntimeData != null))
            {
                UpdateBackupSchedule(vm, vmRuntimeData, context);
            }

            return statusMessage;
        }

        private static void UpdateBackupSchedule(IVMConfigData vm, IVMRuntimeData vmRuntimeData, IVConnectOpsProviderRepository repository)
        {
            repository.GetAdditionalSettings();

            // Not backup if license is not enough
            if (!VConnectLicenseManager.IsFeatureEnabled( SelbeLix.WAP.Common.VConnectConstants.BackupFeature ) 
                && !VConnectLicenseManager.IsFeatureEnabled( SelbeLix.WAP.Common.VConnectConstants.VMwareBackupFeature ))
            {
                // Cleanup is skipped only when neither the general backup feature nor the VMware
                // backup feature is enabled.
                return;
            }

            var vmId = string.Empty;
            // Without a UniqueId, the id comes from the runtime data. Otherwise UniqueId must have
            // at least three colon-separated parts, and "a:b:c" gives "c".
            if (string.IsNullOrEmpty(vm.UniqueId))
            {
                vmId = vmRuntimeData.VMId;
            }
            else
            {
                vmId = vm.UniqueId.Split(':')[2]; // vmId is the 3rd part of uniqueId
            }

            var vConnectSubscription = repository.GetSubscriptionConnectionInfos(vm.SubscriptionId, ConnectionTypeEnum.Veeam).ToList();
            if (vConnectSubscription == null)
            {
                return;
            }

            VMwareBackupVMListUpdater.RemoveVMFromBackupSchedules(
                vm.SubscriptionId, vmId,
                vm.VMName, vm.ConnectionId,
                repository);
        }
    }
}
