/*
 * Identifies a VM by config id, unique id, name and subscription, with its vSphere connection and
 * placement fields; Location builds a new VMwareVMLocation from those three fields on every read,
 * so it picks up later changes.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.DataContracts.VM
{
    public class VirtualMachineDetails
    {
        public int VMConfigId { get; set; }
        public string VMUniqueId { get; set; }
        public string VMName { get; set; }
        public string SubscriptionId { get; set; }
        public string ResourcePoolName { get; set; }
        public string FolderName { get; set; }
        public string RootFolderPath { get; set; }
        public IVSphereConnectionData Connection { get; set; }

        public VMwareVMLocation Location { get { return new VMwareVMLocation(ResourcePoolName, FolderName, RootFolderPath); } }
    }
}
