/*
 * Looks up a VM configuration and, if it is fully created, fetches fresh runtime data for it from
 * the platform it lives on. It first matches the configuration to its platform connection by
 * connection id and connection type. It then dispatches on the connection type to the Spf, Azure,
 * VCenter, Aws or OpenStack finder. The int overload creates and disposes its own repository,
 * while the config overload works on the caller's repository. Null is returned when the
 * configuration is missing or not Created in both states, when no connection matches, or when the
 * connection type is unrecognized; the last two cases are logged.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    internal class VMRuntimeDataFinder
    {
        public static IVMRuntimeData FindVMRuntimeDataAndUpdateCache(IVConnectRepositoryFactory vConnectRepositoryFactory, int configId)
        {
            // The repository is disposed as soon as the inner lookup returns or throws, so it
            // lives only for this single call.
            using (var vConnectRepository = vConnectRepositoryFactory.Create())
            {
                return FindVMRuntimeDataAndUpdateCache(vConnectRepositoryFactory, configId, vConnectRepository);
            }
        }

        private static IVMRuntimeData FindVMRuntimeDataAndUpdateCache(IVConnectRepositoryFactory vConnectRepositoryFactory, int configId,
            IVConnectRepository vConnectRepository)
        {
            // FirstOrDefault yields null for an unknown id, which falls through to the null return
            // below.
            var config = vConnectRepository.VMConfigDatas.FirstOrDefault(v => v.Id == configId);

            // Both current and desired state must be Created; for example, current Created with a
            // different desired state returns null before any connection lookup.
            if (config != null && config.CurrentState == ResourceConfigState.Created && config.DesiredState == ResourceConfigState.Created)
                return FindVMRuntimeDataAndUpdateCache(vConnectRepositoryFactory, vConnectRepository, config);
            return null;
        }

        public static IVMRuntimeData FindVMRuntimeDataAndUpdateCache(IVConnectRepositoryFactory vConnectRepositoryFactory,
            IVConnectRepository vConnectRepository, IVMConfigData vmConfig)
        {
            // Both connection types are cast to int, so they are compared by numeric value.
            var connection = vConnectRepository.PlatformConnections.FirstOrDefault(
                p => p.ConnectionId == vmConfig.ConnectionId && (int)p.ConnectionType == (int)vmConfig.ConnectionType);
            if (connection == null)
            {
                EventLogLogger.LogError("Connection is not available for specified Connection Type : " + vmConfig.ConnectionType + " ConnectionId " + vmConfig.ConnectionId);
                return null;
            }

            // Read once and passed on; it may be null or empty, and only the Azure branch rejects
            // that.
            string vmUniqueId = vmConfig.GetCustomProperty(CustomPropertyConstants.VMUniqueId);
            switch (vmConfig.ConnectionType)
            {
                case ConnectionTypeEnum.Spf:
                    return SpfVmRuntimeDataFinder.UpdateVMRuntimeData(vConnectRepositoryFactory, vConnectRepository, vmConfig, connection, vmUniqueId);
                case ConnectionTypeEnum.Azure:
                    if (string.IsNullOrEmpty(vmUniqueId))
                    {
                        throw new SelbeLixOpError(string.Format("Virtual Machine Id is not set for {0}", vmConfig.VMName));
                    }
                    return AzureVmRuntimeDataFinder.UpdateVMRuntimeData(vConnectRepositoryFactory, vConnectRepository, vmConfig, connection, vmUniqueId);
                case ConnectionTypeEnum.VCenter:
                    // The VCenter finder is not given vmUniqueId; it reads the config's properties
                    // itself.
                    return VmwareVmRuntimeDataFinder.TryFindVMRuntimeDataAndUpdateCache(vConnectRepositoryFactory, vConnectRepository, vmConfig, connection);
                case ConnectionTypeEnum.Aws:
                    return AwsEc2VmRuntimeDataFinder.UpdateVMRuntimeData(vConnectRepositoryFactory, vConnectRepository, vmConfig, connection, vmUniqueId);
                case ConnectionTypeEnum.OpenStack:
                    return OpenStackVmRuntimeDataFinder.UpdateVMRuntimeData(vConnectRepositoryFactory, vConnectRepository, vmConfig, connection, vmUniqueId);
                default:
                    EventLogLogger.LogError("Connection Type is not recognized for specified Connection Type : " + vmConfig.ConnectionType + " ConnectionId " + vmConfig.ConnectionId);
                    // Breaking here leads to the null return below.
                    break;
            }

            return null;
        }
    }
}
