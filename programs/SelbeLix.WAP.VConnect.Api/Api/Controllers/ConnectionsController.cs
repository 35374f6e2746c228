/*
 * Exposes Web API actions that read and change platform connections (vSphere, SPF VM cloud, Azure,
 * OpenStack, DataDomain and backup connections), together with their networks, datastores, custom
 * commands and subscriptions. Most actions either open a data context from GetDataContext in a
 * using block and query it directly, or hand the work to a fresh VConnectConnectionsService built
 * by GetService. Several list actions return null rather than an empty list when
 * RepositoryFactory.ValidateDbSetting fails. Output caching ties the actions together:
 * GetCustomCommands is cached on the server, and every action that changes commands or connection
 * settings carries InvalidateCacheOutput attributes so later reads see the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.Platforms.SqlServer;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Api.Tasks;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using WebAPI.OutputCache;
using System.Text.RegularExpressions;

namespace SelbeLix.Api.Controllers
{
    public class ConnectionsController : VConnectCommonController
    {
        public ConnectionsController()
        {
        }

        ///<summary>Gets the vconnect service</summary>
        private VConnectConnectionsService GetService()
        {
            // A new service is built on each call, so no service state carries over between
            // actions; ImportCustomCommand, ConfigureNetworks and the other service-backed actions
            // each get their own instance.
            return new VConnectConnectionsService(RepositoryFactory, true);
        }
        
        /// <summary>
        /// Gets the configured vCenter connections
        /// </summary>
        /// 
        [HttpGet]
        [ActionName("GetVCenterConnections")]
        public List<VSphereConnectionInfoOut> GetVCenterConnections()
        {
            // A failed database check gives null to the caller, which differs from the empty list
            // returned when the check passes but no vSphere connection exists.
            if(!RepositoryFactory.ValidateDbSetting())
                return null;
            var connections = new List<VSphereConnectionInfoOut>();
            var service = GetService();
            var platformConnections = service.GetPlatformConnections(p => p.ConnectionType == ConnectionTypeEnum.VSphere);

            foreach (var c in platformConnections)
            {
                // Only a JsonReaderException while parsing one connection's stored properties is
                // handled here; that connection is logged and a repair is tried, so one bad record
                // does not fail the whole list. Any other exception ends the request.
                try
                {
                    var connection = new VSphereConnectionInfoOut(new VSphereConnectionInfo(c));
                    connections.Add(connection);
                }
                catch (JsonReaderException ex)
                {
                    EventLogLogger.LogWarning("CorruptedConnection",c.ConnectionName,c.ConnectionId,ex);
                    var corruptConnection = TryToFixConnection(c);
                    // When the repair also fails, TryToFixConnection returns null and the
                    // connection is left out of the result instead of being added as null.
                    if (corruptConnection != null)
                        connections.Add(corruptConnection);
                }

            }
            return connections;
        }

        private VSphereConnectionInfoOut TryToFixConnection(IConnectionData c)
        {
            // The pattern matches only a property name that directly follows an opening brace,
            // such as {"Nìc" : in the stored JSON, and captures the name without its quotes in
            // group 1.
            var p = new Regex("(?:{)(?:\")([^\"]+)(?:\"[ ]*:)");
            var fixedCustomPropertyString = c.CustomPropertiesString;
            foreach (Match m in p.Matches(c.CustomPropertiesString))
            {
                var badProperty = m.Groups[1].Value;
                // Each ì in a captured name becomes a plain i; for example Nìc becomes Nic. Names
                // that contain no ì come back unchanged, so replacing them has no effect.
                var correctedProperty = badProperty.Replace(@"ì", @"i");
                // The replacement runs on the whole string, so every occurrence of the captured
                // text is rewritten, including occurrences inside values and not only the key.
                fixedCustomPropertyString =
                    fixedCustomPropertyString.Replace(badProperty, correctedProperty);
            }
            c.CustomPropertiesString = fixedCustomPropertyString;
            // The rewritten properties are saved through the service before the second parse is
            // tried, so the stored record is changed even when the parse below still fails.
            GetService().UpdateConnectionCustomProperties(c, fixedCustomPropertyString);
            VSphereConnectionInfoOut correctedConnection = null;
            try
            {
                correctedConnection = new VSphereConnectionInfoOut(new VSphereConnectionInfo(c));
            }
            catch (JsonException ex)
            {
                EventLogLogger.LogError("FailedToFixConnection", c.ConnectionName, c.ConnectionId,ex);
            }
            return correctedConnection;

        }

        [HttpGet]
        public List<ConnectionDetailedInfo> GetPlatformConnections()
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var connections = new List<ConnectionDetailedInfo>();
            using (var context = GetDataContext())
            {
                // Only connections that allow management are listed, and this same filtered list
                // is later searched for backup repositories, so a backup connection that does not
                // allow management is never offered.
                var list = context.PlatformConnections.Where(c=>c.IsAllowManagement).ToList();
                // Template rows are loaded into memory once for all connections and then
                // converted, so each connection's template list below is filtered in memory
                // without another query.
                var vmTemplates = context.VMTemplateDefs.ToList().Select(templateData => (VMTemplateBasicInfo) templateData).ToList();
                // A single admin resource template list is built once, and the same list object is
                // assigned to every returned connection.
                var resourceTemplates = GetAdminResourceTemplates(context);

                foreach (var connectionData in list)
                {
                    var connectionTemplates = vmTemplates.Where(template => template.ConnectionId == connectionData.ConnectionId).ToList();

                    var networks = GetConnectionNetworks(connectionData);
                    
                    var connectionStorages = new List<string>();
                    if (connectionData.ConnectionType == ConnectionTypeEnum.VSphere)
                    {
                        // Datastores is stored as one comma-separated string; for example
                        // "ds1,ds2,ds1" gives ["ds1","ds2"]. A missing connection or missing
                        // datastore string gives an empty list.
                        connectionStorages = context.GetVSphereConnection(connectionData.ConnectionId)?.Datastores?.Split(',')?.Distinct().ToList() ?? new List<string>();
                    }
                    
                    var backupConnections = GetBackupConnections(context, connectionData, list);


                    // DataDomain connections whose configuration marks them as tenant connections
                    // are skipped. This check runs after the networks, storages and backup
                    // connections for that entry have already been computed.
                    if (connectionData.ConnectionType == ConnectionTypeEnum.DataDomain)
                    {
                        var cfg = new DataDomainConnection(context.GetPlatformConnection(connectionData.ConnectionId));
                        if (cfg.IsTenantConnection)
                        {
                            continue;
                        }
                    }

                    connections.Add(new ConnectionDetailedInfo
                    {
                        ConnectionId = connectionData.ConnectionId,
                        ConnectionType = connectionData.ConnectionType,
                        Scope = connectionData.Scope,
                        ScopeId = connectionData.ScopeId,
                        ConnectionName = connectionData.ConnectionName,
                        IsAllowManagement = connectionData.IsAllowManagement,
                        IsEnabledForProvisioning = connectionData.IsEnabledForProvisioning,
                        IsEnabledForServiceRequests = connectionData.IsEnabledForServiceRequests,
                        VMTemplates = connectionTemplates,
                        Networks = networks,
                        Storages = connectionStorages,
                        BackupConnections = backupConnections,
                        ResourceTemplates = resourceTemplates,
                        CreatedByUser = connectionData.CreatedByUser
                    });

                }

            }
            return connections;
        }
        /// <summary>
        /// Gets connections List
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<ConnectionBasicInfo> GetConnectionList()
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var result = new List<ConnectionBasicInfo>();
            using (var context = GetDataContext())
            {
                // Unlike GetPlatformConnections, no IsAllowManagement filter is applied here, so
                // connections that do not allow management are included with their flag set.
                result = context.GetPlatformConnections(null).Select(x => new ConnectionBasicInfo
                {
                    ConnectionId = x.ConnectionId,
                    ConnectionName = x.ConnectionName,
                    ConnectionType = x.ConnectionType,
                    IsAllowManagement=x.IsAllowManagement,
                    IsEnabledForProvisioning = x.IsEnabledForProvisioning
                }).ToList();
            }
            return result;

        }

        /// <summary>
        /// Gets networks for specific connection
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        [HttpGet]
        public List<string> GetConnectionNetworks(int connectionId)
        {

            using (var context = GetDataContext())
            {
                var networks = new List<string>();
                var connection = context.GetPlatformConnection(connectionId);

                // Networks are read from live sources, not from the stored "Networks" property
                // that the PlatformConnectionData overload parses. Only vSphere, SPF VM cloud and
                // Azure are handled; every other type, OpenStack and DataDomain included, raises
                // SelbeLixOpError. The result is not sorted.
                switch (connection.ConnectionType)
                {
                    case ConnectionTypeEnum.VSphere:
                        networks  = new VSphereNetworksService(RepositoryFactory, true).GetVSphereNetworks(context, connectionId);
                        break;
                    case ConnectionTypeEnum.SpfVmCloud:
                        networks = new SpfVmCloudNetworksService(RepositoryFactory, true).GetSpfNetworks(context, connectionId);
                        break;
                    case ConnectionTypeEnum.Azure:
                        // A null Networks list on the Azure connection gives an empty list rather
                        // than null.
                        networks = new AzureConnectionOut(connection).Networks?.Select(n => n.Name)?.ToList() ?? new List<string>();
                        break;
                    default:
                        throw new SelbeLixOpError("UnknownConnectionType");
                }
                
                return networks;
            }
        }

        public List<ResourceTemplateBasicInfo> GetAdminResourceTemplates(IVConnectRepository context)
        {
            // Only templates in the AllTenants scope are returned, each wrapped in
            // ResourceTemplateBasicInfo.
            return context.GetVmResourceTemplates(ResourceTemplateScopeType.AllTenants)
                .Select(r => new ResourceTemplateBasicInfo(r)).ToList();
        }

        public List<string> GetBackupConnections(IVConnectRepository context, PlatformConnectionData connection, List<PlatformConnectionData> allConnections)
        {
            var backupConnectionIds = new List<string>();
            var backupConnectionType = ConnectionTypeEnum.Unknown;

            // An explicit BackupConnectionType custom property on the connection takes precedence.
            // Only when it is absent or empty is the additional-settings backup flag checked, and
            // that flag can only select Veeam or Unknown.
            var backupSettingsAssignedCp = connection.GetCustomProperty("BackupConnectionType");
            if (!string.IsNullOrEmpty(backupSettingsAssignedCp))
            {
                // The parse result is ignored; when the text is not an enum name, TryParse leaves
                // the enum's default value, zero, in backupConnectionType.
                Enum.TryParse(backupSettingsAssignedCp, out backupConnectionType);
            }
            else
            {
                var isBackupEnabled = BackupJobHelper.IsBackupEnabledInAdditionalSettings(context, connection.ConnectionType);
                backupConnectionType = isBackupEnabled ? ConnectionTypeEnum.Veeam : ConnectionTypeEnum.Unknown;
            }

            // Candidate repositories are the connections in allConnections whose type equals the
            // chosen backup type. For example, a vSphere connection whose BackupConnectionType is
            // "Veeam", with Veeam connections 7 and 9 both enabling VMware backups, gives
            // ["7","9"].
            var possibleBackupRepositories = allConnections.Where(c => c.ConnectionType == backupConnectionType).ToList();
            foreach (var possibleBackupRepository in possibleBackupRepositories) 
            {
                var backupSettings = new BackupSettings(possibleBackupRepository);
                GetAppropriateConnectionBackups(connection.ConnectionType, possibleBackupRepository.ConnectionId, backupConnectionIds, backupSettings);
            }

            return backupConnectionIds;
        }

        /// <summary>
        /// The id is added only for a vSphere connection whose repository enables VMware backups,
        /// or for an SPF VM cloud connection whose repository enables Hyper-V backups; for any
        /// other connection type the list is left unchanged. Results are added to the caller's list
        /// instead of being returned.
        /// </summary>
        public void GetAppropriateConnectionBackups(ConnectionTypeEnum connectionType, int backupConnectionId, List<string> backupConnectionIds, BackupSettings backupSettings)
        {
            if (connectionType == ConnectionTypeEnum.VSphere && backupSettings.IsVMwareBackupsEnabled)
            {
                backupConnectionIds.Add(backupConnectionId.ToString());
                return;
            }
            if (connectionType == ConnectionTypeEnum.SpfVmCloud && backupSettings.IsVConnectHyperVBackupsEnabled)
            {
                backupConnectionIds.Add(backupConnectionId.ToString());
                return;
            }
        }

        public List<string> GetConnectionNetworks(PlatformConnectionData connection)
        {
            var networkNames = new List<string>();
            var networkData = connection.GetCustomProperty("Networks");
            // A missing or empty "Networks" property gives an empty list before any JSON parsing.
            if (string.IsNullOrEmpty(networkData))
                return networkNames;

            // The stored JSON is parsed into the network type of the connection's platform; types
            // not listed here add nothing and return an empty list. A parse error is not caught
            // and propagates to the caller.
            switch (connection.ConnectionType)
            {
                case ConnectionTypeEnum.VSphere:
                    var vSphereNetworks = JsonConvert.DeserializeObject<List<VSphereNetworkInfo>>(networkData);
                    if(vSphereNetworks != null)
                        networkNames.AddRange(vSphereNetworks.Select(n => n.NetworkName));
                    break;
                case ConnectionTypeEnum.SpfVmCloud:
                    var spfNetworks = JsonConvert.DeserializeObject<List<SpfNetworkInfo>>(networkData);
                    if(spfNetworks != null)
                        networkNames.AddRange(spfNetworks.Select(n => n.Name));
                    break;
                case ConnectionTypeEnum.OpenStack:
                    var openStackNetworks = JsonConvert.DeserializeObject<List<OpenStackNetworkInfo>>(networkData);
                    if(openStackNetworks != null)
                        networkNames.AddRange(openStackNetworks.Select(n => n.NetworkName));
                    break;
                case ConnectionTypeEnum.Azure:
                    var azureNetworks = JsonConvert.DeserializeObject<List<AzureNetworkInfo>>(networkData);
                    if(azureNetworks != null)
                        networkNames.AddRange(azureNetworks.Select(n => n.Name));
                    break;
            }

            // Names are sorted by ordinal comparison that ignores case, so "lan" and "LAN" are
            // treated as equal for ordering.
            networkNames.Sort(StringComparer.OrdinalIgnoreCase);
            return networkNames;
        }

        /// <summary>
        ///     Gets Connection ids for provided subscription ids
        /// </summary>
        /// <param name="subscriptionIds"></param>
        [HttpPost]
        public List<int> GetResourceBasedConnectionIds(List<string> subscriptionIds)
        {
            var connectionIds = new List<int>();
            using (var context = GetDataContext())
            {
                foreach (var subscriptionId in subscriptionIds)
                {
                    // Subscriptions that are missing or marked deleted add no connections.
                    var subscriptionData =
                        context.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId && !s.IsDeleted);
                    if (subscriptionData != null)
                    {
                        var subConnectionConfigs = context.SubscriptionConnections.Where(c => c.SubscriptionId == subscriptionId).ToList();
                        // All VM configs that have a subscription are fetched again for each
                        // subscription that passes the check above, not once for the whole
                        // request.
                        var vms = context.GetAllVMConfigsWithSubscription();
                        foreach (var subConfig in subConnectionConfigs)
                        {
                            // Skipping ids already collected keeps the result free of duplicates
                            // when several subscriptions share a connection.
                            if (!connectionIds.Contains(subConfig.ConnectionId))
                            {
                                bool validConnection;
                                // A connection counts if the subscription has resource configs on
                                // it. Failing that, it counts only if some VM config uses that
                                // connection. For example, connection 4 with no resource configs
                                // for the subscription and no VMs on it is left out.
                                if (new ResourceConfigsService(false).GetResourceConfigByConnection(subscriptionId, subConfig.ConnectionId, context).Count == 0)
                                {
#pragma warning disable S6603 // Use a LINQ method that takes the predicate as an argument instead, as it avoids inefficient iteration of the collection multiple times
                                    validConnection = vms.Where(v => v.VMConfig.ConnectionId == subConfig.ConnectionId).ToList().Count != 0;
#pragma warning restore S6603 // Use a LINQ method that takes the predicate as an argument instead, as it avoids inefficient iteration of the collection multiple times
                                }
                                else
                                    validConnection = true;
                                if (validConnection)
                                    connectionIds.Add(subConfig.Connection.ConnectionId);
                            }
                        }
                    }
                }
            }
            return connectionIds;
        }

        [HttpPost]
        public async Task Add(VSphereConnectionInfo connection)
        {
            // An unauthenticated identity name is recorded as "anonymous" and passed to the
            // service under the WapUsername key.
            var username = SelbeLixPrincipal.Current.Identity.Name ?? "anonymous";
            // The type is forced to VSphere whatever the client sent, because this action is for
            // vCenter connections only.
            connection.ConnectionType = ConnectionTypeEnum.VSphere;
            await GetService().AddOrUpdatePlatformConnection(connection, false, new ParamDef(ConstParamKeys.WapUsername, username));
        }


        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPut]
        public async Task Update(VSphereConnectionInfo c)
        {
            var username = SelbeLixPrincipal.Current.Identity.Name ?? "anonymous";
            // Same call as Add except that true is passed where Add passes false, and the
            // connection type sent by the client is kept. The attribute clears the cached
            // GetCustomCommands output.
            await GetService().AddOrUpdatePlatformConnection(c, true, new ParamDef(ConstParamKeys.WapUsername, username));
        }

        /// <summary>
        /// Only starts the synchronize connection object worker
        /// </summary>
        /// <param name="connection"></param>
        [HttpPost]
        public void Sync(VSphereConnectionInfo connection)
        {
            Action t = () => { SyncScheduledTask.AddConnectionToSync(connection.ConnectionId, connection.ConnectionType); };
            // BeginInvoke runs the delegate on a thread-pool thread and the result is never
            // awaited, so the request returns before the connection is queued for sync.
            t.BeginInvoke(null, null);
        }


        [HttpPost]
        [InvalidateCacheOutput("Get",typeof(DataStoresController))]
        public void ConfigureDatastores(VSphereConnectionInfo connection)
        {
            using (var context = GetDataContext())
            {
                // The new datastore list is saved first and then pushed into the status updater's
                // cached data. The attribute clears DataStoresController's cached Get output so
                // the next read reflects the change.
                context.UpdateConnectionDatastores(new VSphereConnectionData(connection));
                DatastoreStatusUpdaterScheduledTask.UpdateCachedData(connection.Datastores, connection.ConnectionId);
            }
        }


        [HttpPost]
        public void Delete(VSphereConnectionRef connection)
        {
            using (var context = GetDataContext())
            {
                context.DeleteConnection(connection.Id);
            }
        }

        /// <summary>
        /// Results are cached on the server for 300 seconds, so the actions below that change
        /// commands carry InvalidateCacheOutput for this action.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        public List<ResourceCommandOut> GetCustomCommands(int connectionId)
        {
            using (var context = GetDataContext())
            {
                // Each stored command is mapped through MapResourceCommandFromDbForAdminEdit
                // before it is returned.
                return context.GetCustomCommandsForConnection(connectionId).Select(VirtualMachineInfoMapper.MapResourceCommandFromDbForAdminEdit).ToList();
            }
        }


        [HttpPost]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void AddCustomCommand(ResourceCommandInput input)
        {
            GetService().AddOrUpdateCustomCommand(input);
        }


        [HttpPut]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void UpdateCustomCommand(ResourceCommandInput input)
        {
            // Same service call as AddCustomCommand, with true passed as the extra argument.
            GetService().AddOrUpdateCustomCommand(input, true);
        }


        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPost]
        public void DeleteCustomCommand(List<int> commandIds)
        {
            using (var context = GetDataContext())
            {
                // The whole list of ids is passed to the repository in one call.
                context.DeleteCustomCommand(commandIds);
            }
        }

        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPost]
        public string ImportCustomCommand(ResourceCommandImportData input)
        {
            return GetService().ImportCustomCommand(input);
        }

        [HttpGet]
        public ResourceCommandExportData ExportCustomCommand(int commandId)
        {
            return GetService().ExportCustomCommandForZip(commandId);
        }

        [InvalidateCacheOutput("GetCustomCommands")]
        [InvalidateCacheOutput("GetConnectionNetworks",typeof(TenantController))]
        [HttpPut]
        public string ConfigureNetworks(ConnectionNetworksIn input)
        {
            // Besides the custom command cache, this also clears TenantController's cached
            // GetConnectionNetworks output so tenants see the new network set.
            return GetService().ConfigureNetworks(input);
        }

        [HttpPut]
        [InvalidateCacheOutput("GetConnectionDVSwitches", typeof(TenantController))]
        public void ConfigureDVSwitches(ConnectionDVSwitchesIn input)
        {
            GetService().ConfigureDVSwitches(input);
        }

        [HttpGet]
        public List<ConnectionNetworks> GetAllConnectionNetworks()
        {
            return GetService().GetAllConnectionNetworks();
        }

        [HttpGet]
        [ActionName("GetConfiguredVCenterConnectionNetworks")]
        public List<VSphereNetworkInfo> GetConfiguredVCenterConnectionNetworks(int connectionId)
        {
            using (var context = GetDataContext())
            {
                // The stored properties are parsed without the corrupt-JSON repair used by
                // GetVCenterConnections, so a parse error here propagates to the caller.
                var connection = new VSphereConnectionInfoOut(new VSphereConnectionInfo(context.GetPlatformConnection(connectionId)));
                return connection.Networks;
            }
        }


        [HttpGet]
        [ActionName("GetConfiguredVCenterConnectionDVSwitches")]
        public List<VSphereDVSwitchInfo> GetConfiguredVCenterConnectionDVSwitches(int connectionId)
        {
            using (var context = GetDataContext())
            {
                var connection = new VSphereConnectionInfoOut(new VSphereConnectionInfo(context.GetPlatformConnection(connectionId)));
                return connection.DVSwitches;
            }
        }

        [HttpGet]
        [ActionName("GetDataStoreNames")]
        public List<string> GetDataStoreNames(int connectionId)
        {
            using (var context = GetDataContext())
            {
                var connection = new VSphereConnectionInfoOut(new VSphereConnectionInfo(context.GetPlatformConnection(connectionId)));
                // A null datastore string gives null here, whereas GetPlatformConnections gives an
                // empty list; duplicate names are removed as in the example there.
                return connection.Datastores?.Split(',')?.Distinct().ToList();
            }
        }

        [HttpPut]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void UpdateCustomCommandPublishedStatus(PublishStatusInput commands)
        {
            using (var context = GetDataContext())
            {
                // All commands of the connection are loaded once, and each requested resource id
                // is matched against this in-memory list.
                var connectionCommands = context.GetCustomCommandsForConnection(commands.ConnectionId).Cast<ResourceCommandData>().ToList();
                foreach (var command in commands.ResourceDetails)
                {
                    var connectionCommand = connectionCommands.FirstOrDefault(x => x.CommandId == command.ResourceId);
                    // The publish status and published name are written as custom properties on
                    // each matched command.
                    connectionCommand.SetCustomProperty("iPTPublishStatus", commands.Status.ToString());
                    connectionCommand.SetCustomProperty("FriendlyName", command.PublishedName);
                }
                // One SaveChanges call after the loop commits every command's changes together.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Gets the subscriptions that are available for the connection.
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        [ActionName("GetAvailableConnectionSubscriptions")]
        [HttpGet]
        public List<SubscriptionInfo> GetAvailableConnectionSubscriptions(int connectionId)
        {
            using (var context = GetDataContext())
            {
                var result = new List<SubscriptionInfo>();

                var subscriptions = context.GetAvailableConnectionSubscriptions(connectionId);
                foreach (var subscription in subscriptions)
                {
                    // Each entry is unwrapped to its Subscription and converted to
                    // SubscriptionInfo, preserving the repository's order.
                    result.Add(new SubscriptionInfo(subscription.Subscription));
                }

                return result;
            }
        }
    }
}
