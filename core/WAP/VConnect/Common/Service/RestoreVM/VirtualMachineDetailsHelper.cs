/*
 * Gathers the vSphere placement of a VM from its config record. GetVMDetails reads the target
 * folder, root folder and resource pool custom properties, plus the config's connection id and
 * unique id, into a new instance. The properties are plain get and set over backing fields.
 * Strings start as null and the connection id as 0 until GetVMDetails or a caller sets them.
 */
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    /// <summary>
    /// Carries the placement values that the VMware restore passes into the restore command and
    /// connection lookup.
    /// </summary>
    public class VirtualMachineDetailsHelper
    {
        private string resourcePoolName = null;

        private string folderName = null;
        
        /// <summary>
        /// Zero until set; GetVMDetails always copies the config's ConnectionId, which is then used
        /// to load the vSphere connection.
        /// </summary>
        private int connectionId = 0;

        private string rootFolderPath = null;

        private string vmUniqueId = null;
        
        public string ResourcePoolName
        {
            get
            {
                return resourcePoolName;
            }

            set
            {
                resourcePoolName = value;
            }
        }

        public string FolderName
        {
            get
            {
                return folderName;
            }

            set
            {
                folderName = value;
            }
        }

        public int ConnectionId
        {
            get
            {
                return connectionId;
            }

            set
            {
                connectionId = value;
            }
        }

        public string RootFolderPath
        {
            get
            {
                return rootFolderPath;
            }

            set
            {
                rootFolderPath = value;
            }
        }

        public string VMUniqueId
        {
            get
            {
                return vmUniqueId;
            }

            set
            {
                vmUniqueId = value;
            }
        }

        /// <summary>
        /// Reads three custom properties by their enum key names. Whatever GetCustomProperty
        /// returns for an absent key is stored as is, since no defaults are applied here.
        /// </summary>
        public static VirtualMachineDetailsHelper GetVMDetails(IVMConfigData vmConfig)
        {
            // Folder, root folder and resource pool are read separately, so each can be set or
            // missing on its own.
            var targetFolder = vmConfig.GetCustomProperty(Api.VMCustomPropertyKey.TargetFolder.ToString());
            var targetRootFolder = vmConfig.GetCustomProperty(Api.VMCustomPropertyKey.TargetRootFolder.ToString());
            var targetResourcePool = vmConfig.GetCustomProperty(Api.VMCustomPropertyKey.TargetResourcePool.ToString());

            var connectionId = vmConfig.ConnectionId;

            return new VirtualMachineDetailsHelper()
            {
                VMUniqueId = vmConfig.UniqueId,
                ResourcePoolName = targetResourcePool,
                FolderName = targetFolder,
                RootFolderPath = targetRootFolder,
                ConnectionId = connectionId
            };
        }
    }
}
