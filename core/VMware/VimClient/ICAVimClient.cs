/*
 * Declares the lookups a client offers against a virtual infrastructure endpoint. Each returns a
 * CAVimClientResult, so its flag, message and payload carry the answer instead of a typed return
 * value.
 */
namespace SelbeLix.VMware.VimClient {
    public interface ICAVimClient {
        bool IsDirectHostMode { get; }
        CAVimClientResult GetVMInfo(string vmName);
        CAVimClientResult IsVMPresentInFolder(string datacenterName, string folderName, string rootFolderPath, string vmName);
        CAVimClientResult IsVMPresentInRP(string datacenterName, string clusterName, string rpName, string vmName);
        /// <summary>
        /// Identifies the VM by a unique id rather than by name, unlike the other presence checks.
        /// </summary>
        CAVimClientResult IsVMPresent(string datacenterName, string clusterName, string rpName, string vmUniqueId);
        /// <summary>
        /// Takes no root folder path, unlike IsVMPresentInFolder.
        /// </summary>
        CAVimClientResult IsVMPresentInFolder2(string datacenterName, string folderName, string vmName);
        CAVimClientResult GetVMTemplates(string datacenter);
        CAVimClientResult GetVMTemplate(string datacenter, string templateName);
        CAVimClientResult GetNetworks(string datacenter);
        CAVimClientResult GetDVSwitches(string datacenter);
        CAVimClientResult GetTenantNetworks(string datacenter, string subscriptionId, string namePattern);
        CAVimClientResult GetDataStores(string datacenterName, string clusterName);
        CAVimClientResult GetDataStoreClusterDatastores(string datacenterName, string vCenterClusterName, string dsClusterName);
    }
}
