using System;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    /// <summary>
    /// Force delete of a VM record: its pending deployments are cancelled and the VM is marked removed
    /// with its usage closed, whatever the platform says.
    /// </summary>
    internal static class VmForceDeleter
    {
        public static void ForceDeleteVM(string subscriptionId, DeleteVMConfigInput input, IVConnectRepository context, string userName)
        {
            var vm = (VMConfigData)context.GetVMConfig(subscriptionId, input.VmConfigDataId);
            CommonVirtualMachineService.CancelDeployments(context, vm);
            vm.UpdateStatus(context, "Force deleted by " + userName, ResourceConfigOperationStatus.Succeeded, ResourceConfigState.Removed);
            VirtualMachinesService.UpdateLastRawUsage(context, vm.Id, DateTime.UtcNow);
            context.SaveChanges();
        }
    }
}
