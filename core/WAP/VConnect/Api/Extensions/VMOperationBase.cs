/*
 * Base for operations on a single VM, adding a VM name and id to the tenant data. Its constructors
 * cover connection info with a location, connection data with a location, and a
 * VirtualMachineDetails record supplying location, subscription and name.
 */
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public abstract class VMOperationBase:TenantOperationBase
    {
        public string VMName { get; set; }

        public string VMId { get; set; }

        protected VMOperationBase(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string subscriptionId,
            string vmName, string hostName = null, string vmId = null)
            : base(vsc, vmLocation, subscriptionId, hostName)
        {
            VMName = vmName;
            VMId = vmId;
        }

        /// <summary>
        /// Optional parameters here come in vmId, hostName order, but in hostName, vmId order in
        /// the VSphereConnInfo constructor, so positional callers must match the overload.
        /// </summary>
        protected VMOperationBase(IVSphereConnectionData hc, VMwareVMLocation vmLocation, string subscriptionId,
            string vmName, string vmId = null, string hostName = null)
            : base(hc, vmLocation, subscriptionId, hostName)
        {
            VMName = vmName;
            VMId = vmId;
        }
        protected VMOperationBase(IVSphereConnectionData hc, VirtualMachineDetails vmDetails, string hostName = null) : base(hc, vmDetails.Location, vmDetails.SubscriptionId, hostName)
        {
            VMName = vmDetails.VMName;
            if (string.IsNullOrEmpty(vmDetails.VMUniqueId))
            {
                VMId = null;
            }
            else
            {
                // Keeps the third colon-separated part of VMUniqueId, so "a:b:c" gives "c". A
                // value with fewer than three parts throws IndexOutOfRangeException.
                VMId = vmDetails.VMUniqueId.Split(':')[2];
            }
        }
    }
}
