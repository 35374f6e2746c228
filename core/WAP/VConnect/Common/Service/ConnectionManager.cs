/*
 * Turns a stored platform connection id into a virtual machine manager for that connection's
 * platform, in an admin or a tenant flavour. Both public lookups open a repository context from
 * the factory, find the single connection row with the given id, and switch on its connection type
 * to pick a helper. Each helper builds a provider from the connection row, the same repository
 * factory and the admin flag. The context opened for the lookup is disposed when the method
 * returns, so providers are handed the factory rather than that context. Connection types without
 * a case in the switch end in NotSupportedException.
 */
using System;
using System.Linq;

using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.Common.VConnect;


namespace SelbeLix.WAP.VConnect.Common.Service
{
    using System.Management.Automation;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;
    using SelbeLix.WAP.VConnect.Platforms.CommVault;
    using SelbeLix.WAP.VConnect.Platforms.DataDomain;
    using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs;
    using SelbeLix.WAP.VConnect.Platforms.WapWebsites;
    using SelbeLix.WAP.VConnect.Platforms.SqlServer;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using System.Collections.Concurrent;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using Resources = SelbeLix.WAP.Common.Resources;

    public static class ConnectionManager
    {
        /// <summary>
        /// Passes true as the second constructor argument; NewTenantVSphereVmManager below passes
        /// false. Neither helper uses the connection row.
        /// </summary>
        private static VSphereConnectionProvider NewAdminVSphereVmManager(IVConnectRepositoryFactory repositoryFactory)
        {
            var vSphereConnectionProvider = new VSphereConnectionProvider(repositoryFactory, true);
            return vSphereConnectionProvider;
        }

        private static VSphereConnectionProvider NewTenantVSphereVmManager(IVConnectRepositoryFactory repositoryFactory)
        {
            var vSphereConnectionProvider = new VSphereConnectionProvider(repositoryFactory, false);
            return vSphereConnectionProvider;
        }

        /// <summary>
        /// Returns the admin-side manager for connectionId. The true flag passed to every helper
        /// here is what separates it from GetTenantVMController.
        /// </summary>
        public static IAdminVirtualMachineManager GetAdminVMController(
            IVConnectRepositoryFactory repositoryFactory, int connectionId)
        {
            using (var vConnectDbContext = repositoryFactory.Create())
            {
                var allConnections = vConnectDbContext.PlatformConnections;
                // Single throws InvalidOperationException when no row, or more than one row, has
                // this id, so an unknown id fails here before any provider is built.
                var connectionData = allConnections.Single(m => m.ConnectionId == connectionId);
                var type = connectionData.ConnectionType;
                switch (type)
                {
                    case ConnectionTypeEnum.VCenter:
                        {
                            // vCenter is the only case built without connectionData, so the
                            // resulting provider gets just the repository factory and the admin
                            // flag.
                            var adminVSphereVmManager = NewAdminVSphereVmManager(repositoryFactory);
                            return adminVSphereVmManager;
                        }
                    case ConnectionTypeEnum.Azure:
                        {
                            var controller = GetAzureConnectionProvider(repositoryFactory, connectionData, true);
                            return controller;
                        }
                    case ConnectionTypeEnum.Aws:
                        {
                            var controller = GetAwsConnectionProvider(repositoryFactory, connectionData, true);
                            return controller;
                        }
                    case ConnectionTypeEnum.SpfVmCloud:
                        {
                            var controller = NewSpfVmCloudConnectionProvider(repositoryFactory, connectionData, true);
                            return controller;
                        }
                    case ConnectionTypeEnum.OpenStack:
                        {
                            var controller = NewOpenStackVMConnectionProvider(repositoryFactory, connectionData, true);
                            return controller;
                        }
                    default:
                        // The message is the resource text with the unsupported type appended
                        // directly, with no separator added here.
                        throw new NotSupportedException($"{Resources.Create_connection_error}{type}");
                }
            }
        }

        /// <summary>
        /// Mirrors GetAdminVMController case for case, but with false as the admin flag and an
        /// error message that also names the connection id.
        /// </summary>
        public static ITenantVirtualMachineManager GetTenantVMController(
            IVConnectRepositoryFactory repositoryFactory, int connectionId)
        {
            using (var vConnectDbContext = repositoryFactory.Create())
            {
                var allConnections = vConnectDbContext.PlatformConnections;
                var connectionData = allConnections.Single(m => m.ConnectionId == connectionId);
                var type = connectionData.ConnectionType;
                switch (type)
                {
                    case ConnectionTypeEnum.VCenter:
                        {
                            var controller = NewTenantVSphereVmManager(repositoryFactory);
                            return controller;
                        }
                    case ConnectionTypeEnum.Azure:
                        {
                            var controller = GetAzureConnectionProvider(repositoryFactory, connectionData, false);
                            return controller;
                        }
                    case ConnectionTypeEnum.Aws:
                        {
                            var controller = GetAwsConnectionProvider(repositoryFactory, connectionData, false);
                            return controller;
                        }
                    case ConnectionTypeEnum.SpfVmCloud:
                        {
                            var controller = NewSpfVmCloudConnectionProvider(repositoryFactory, connectionData, false);
                            return controller;
                        }
                    case ConnectionTypeEnum.OpenStack:
                        {
                            var controller = NewOpenStackVMConnectionProvider(repositoryFactory, connectionData, false);
                            return controller;
                        }
                    default:
                        // The resource string is formatted with the connection type as argument 0
                        // and the connection id as argument 1.
                        throw new NotSupportedException(string.Format(Resources.ConnectionManager_no_tenant_VM_controller_for_connection_type__0__in_connection__1_, type, connectionId));
                }
            }
        }

        /// <summary>
        /// The same repository factory is supplied for both of the provider's factory parameters;
        /// the Azure, Aws and OpenStack helpers below follow the same pattern.
        /// </summary>
        private static SpfVmCloudConnectionProvider NewSpfVmCloudConnectionProvider(IVConnectRepositoryFactory repositoryFactory, PlatformConnectionData connectionData, bool isAdmin)
        {
            return new SpfVmCloudConnectionProvider(connectionData, repositoryFactory, repositoryFactory, isAdmin);
        }


        /// <summary>
        /// Public, unlike the other helpers, so a caller that already holds a connection row can
        /// build an Azure provider directly, without the id lookup.
        /// </summary>
        public static AzureConnectionProvider GetAzureConnectionProvider(
            IVConnectRepositoryFactory repositoryFactory, PlatformConnectionData connectionData, bool isAdmin)
        {
            return new AzureConnectionProvider(connectionData, repositoryFactory, repositoryFactory, isAdmin);
        }

        private static AwsConnectionProvider GetAwsConnectionProvider(
            IVConnectRepositoryFactory repositoryFactory, PlatformConnectionData connectionData, bool isAdmin)
        {
            return new AwsConnectionProvider(connectionData, repositoryFactory, repositoryFactory, isAdmin);
        }

        private static OpenStackVMConnectionProvider NewOpenStackVMConnectionProvider(
            IVConnectRepositoryFactory repositoryFactory, PlatformConnectionData connectionData, bool isAdmin)
        {
            // Unlike the other helpers, this one hands over the connection row cast to
            // IConnectionData rather than as PlatformConnectionData.
            return new OpenStackVMConnectionProvider((IConnectionData) connectionData, repositoryFactory,
                repositoryFactory, isAdmin);
        }
    }
}
