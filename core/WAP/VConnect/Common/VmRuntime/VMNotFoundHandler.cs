using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SimpleClient.Providers;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    /// <summary>
    /// Handles a vCenter VM whose name is now held by another machine (another mor) at the VM's
    /// location: the configured machine is gone, so its config is marked not found.
    /// </summary>
    internal class VMNotFoundHandler
    {
        private readonly VSphereConnectionData _connection;
        private readonly VMwareVMLocation _location;

        public VMNotFoundHandler(VSphereConnectionData connection, VMwareVMLocation location, string activityId)
        {
            _connection = connection;
            _location = location;
        }

        /// <summary>
        /// Marks an in-service config (current state Created) not found and returns true; any
        /// other config (being deployed, deleted or in error) is left as it is and false returned.
        /// </summary>
        public bool Handle(IVMConfigData vmConfig, VSphereClientResult result, IVConnectRepository repository)
        {
            if (vmConfig.CurrentState != ResourceConfigState.Created)
            {
                return false;
            }
            VMRuntimeCache.UpdateVmNotFoundInDbAndCache(repository, vmConfig, string.Format("VM not found in '{0}' ({1}): {2}",
                _connection.ConnectionName, _location.FolderName ?? _location.ResourcePoolName, result.Message));
            return true;
        }
    }
}
