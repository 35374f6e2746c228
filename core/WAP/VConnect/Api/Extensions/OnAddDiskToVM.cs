/*
 * Operation on one VM, built from VirtualMachineDetails, that carries the size and storage format
 * of a disk to add. The host name is passed to the base as null.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnAddDiskToVM : VMOperationBase
    {
        public int DiskSize { get; set; }
        public string DiskStorageFormat { get; set; }

        public OnAddDiskToVM(IVSphereConnectionData hc, VirtualMachineDetails vmDetails, int diskSize, string diskStorageFormat)
            : base(hc, vmDetails, null)
        {
            DiskSize = diskSize;
            DiskStorageFormat = diskStorageFormat;
        }
    }
}
