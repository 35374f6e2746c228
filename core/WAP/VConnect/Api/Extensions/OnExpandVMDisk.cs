/*
 * Operation on one VM, built from VirtualMachineDetails with a null host name, that carries which
 * disk to expand and the requested DiskSize.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnExpandVMDisk : VMOperationBase
    {
        public int DiskSize { get; set; }
        public string DiskName { get; set; }

        public OnExpandVMDisk(IVSphereConnectionData hc, VirtualMachineDetails vmDetails, int diskSize, string diskName)
            : base(hc, vmDetails, null)
        {
            DiskSize = diskSize;
            DiskName = diskName;
        }
    }
}
