using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    /// <summary>
    /// Helps OpenStack VMStatus update service finding the right VM matching given platform, and other credentials.
    /// </summary>
    internal class OpenStackVmRuntimeDataFinder
    {
        /// <summary>
        /// Get VM status update from a OpenStack environment, update data store and Cache with latest datastore.
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="repository">IVConnectRepository</param>
        /// <param name="vmConfig">IVMConfigData</param>
        /// <param name="platformData">PlatformConnectionData</param>
        /// <param name="activityId">activity id, use for tracing.</param>
        /// <returns></returns>
        public static IVMRuntimeData UpdateVMRuntimeData(IVConnectRepositoryFactory vConnectRepositoryFactory, IVConnectRepository repository, IVMConfigData vmConfig, PlatformConnectionData platformData, string activityId)
        {
            // A new provider is built on every call.
            var openStackConnectionProvider = GetOpenStackVMConnectionProvider(vConnectRepositoryFactory, platformData);

            // OpenStack VMs are looked up only by UniqueId. Result blocks, and any failure
            // propagates to the caller as an AggregateException.
            var vmInfo = openStackConnectionProvider.GetVirtualMachineByVmUniqueId(vmConfig.SubscriptionId, activityId, AzureResourceNames.VirtualMachine, vmConfig.Id, vmConfig.UniqueId).Result;

            // A null vmInfo leaves the store and cache unchanged and returns null.
            return VMRuntimeCache.UpdateVMRuntimeDataInDbAndCache(repository, vmConfig, vmInfo);
        }

        /// <summary>
        /// Creats a new <see cref="OpenStackVMConnectionProvider"/> for given platform data
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="platformData">platform data</param>
        /// <returns>a new <see cref="OpenStackVMConnectionProvider"/> based on given platform data</returns>
        private static OpenStackVMConnectionProvider GetOpenStackVMConnectionProvider(IVConnectRepositoryFactory vConnectRepositoryFactory, PlatformConnectionData platformData)
        {
            return new OpenStackVMConnectionProvider(platformData, vConnectRepositoryFactory, vConnectRepositoryFactory, useCache: true);
        }
    }
}
