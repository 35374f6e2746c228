/*
 * Locates a VMware VM by resource pool, folder and root folder path, values that are set only
 * through the constructors.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.VM
{
    public class VMwareVMLocation
    {
        public string ResourcePoolName { get; private set; }
        public string FolderName { get; private set; }
        public string RootFolderPath { get; private set; }

        public VMwareVMLocation(string resourcePoolName, string folderName, string folderRootPath)
        {
            ResourcePoolName = resourcePoolName;
            FolderName = folderName;
            RootFolderPath = folderRootPath;
        }

        /// <summary>
        /// Reads the three values from the VM configuration's custom properties named
        /// ResourcePoolName, FolderName and RootFolderPath, then passes them to the first
        /// constructor.
        /// </summary>
        public VMwareVMLocation(IVMConfigData v, ISubscriptionData sub = null)
            : this(v.GetCustomProperty("ResourcePoolName"), v.GetCustomProperty("FolderName"), v.GetCustomProperty("RootFolderPath")) { }

        public VMwareVMLocation() { }
    }
}
