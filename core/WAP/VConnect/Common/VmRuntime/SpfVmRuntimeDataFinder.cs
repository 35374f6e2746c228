using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    /// <summary>
    /// Helps VMStatus update service finding the right VM matching given platform, and other credentials.
    /// </summary>
    internal class SpfVmRuntimeDataFinder
    {
        /// <summary>
        /// Get VM status update from a SPF VM Cloud environment, update data store and Cache with latest datastore.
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
            var spfVmCloudConnectionProvider = GetSpfVmCloudConnectionProvider(vConnectRepositoryFactory, platformData);

            // Lookup uses UniqueId when it is set and falls back to VMName otherwise. UniqueId is
            // saved after the first successful update, so later lookups switch to using it.
            var vmInfo = !string.IsNullOrEmpty(vmConfig.UniqueId)
                ? spfVmCloudConnectionProvider.GetVirtualMachineByVmUniqueId(vmConfig.SubscriptionId, activityId, AzureResourceNames.VirtualMachine, vmConfig.Id, vmConfig.UniqueId).Result
                : spfVmCloudConnectionProvider.GetVirtualMachine(vmConfig.SubscriptionId, activityId, AzureResourceNames.VirtualMachine, vmConfig.Id, vmConfig.VMName).Result;

            // When nothing is found, the VM is flagged as not found in the store, with the same
            // log text as the AWS path. The return below then yields null.
            if (vmInfo == null)
            {
                VMRuntimeCache.UpdateVmNotFoundInDbAndCache(repository, vmConfig, "Aws VM Instance not found");
            }

            return VMRuntimeCache.UpdateVMRuntimeDataInDbAndCache(repository, vmConfig, vmInfo);
        }

        /// <summary>
        /// Creats a new <see cref="SpfVmCloudConnectionProvider"/> for given platform data
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="platformData">platform data</param>
        /// <returns>a new <see cref="SpfVmCloudConnectionProvider"/> based on given platform data</returns>
        public static SpfVmCloudConnectionProvider GetSpfVmCloudConnectionProvider(IVConnectRepositoryFactory vConnectRepositoryFactory, PlatformConnectionData platformData)
        {
            return new SpfVmCloudConnectionProvider(platformData, vConnectRepositoryFactory, vConnectRepositoryFactory, useCache: true);
        }
    }
}
