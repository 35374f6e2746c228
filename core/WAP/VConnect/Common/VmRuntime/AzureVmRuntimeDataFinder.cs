using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    /// <summary>
    /// Helps VMStatus update service finding the right VM matching given platform, and other credentials.
    /// </summary>
    internal class AzureVmRuntimeDataFinder
    {
        /// <summary>
        /// Get VM status update from a Azure environment, update data store and Cache with latest datastore.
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
            var azureConnectionProvider = GetAzureConnectionProvider(vConnectRepositoryFactory, platformData);

            // Azure VMs are looked up by VMName, not UniqueId. Result blocks the thread, and any
            // failure surfaces as an AggregateException, which is not caught here.
            var vmInfo = azureConnectionProvider.GetVirtualMachine(vmConfig.SubscriptionId, activityId, AzureResourceNames.VirtualMachine, vmConfig.Id, vmConfig.VMName).Result;

            // A null vmInfo returns null without marking the VM as not found, unlike the AWS path.
            return VMRuntimeCache.UpdateVMRuntimeDataInDbAndCache(repository, vmConfig, vmInfo);
        }

        /// <summary>
        /// Creats a new <see cref="AzureConnectionProvider"/> for given platform data
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="platformData">platform data</param>
        /// <returns>a new <see cref="AzureConnectionProvider"/> based on given platform data</returns>
        public static AzureConnectionProvider GetAzureConnectionProvider(IVConnectRepositoryFactory vConnectRepositoryFactory, PlatformConnectionData platformData)
        {
            return new AzureConnectionProvider(platformData, vConnectRepositoryFactory, vConnectRepositoryFactory, useCache: true);
        }
    }
}
