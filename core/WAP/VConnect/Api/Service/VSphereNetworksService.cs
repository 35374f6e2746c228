/*
 * Serves vSphere virtual networks for tenant subscriptions, reading them either from stored
 * resource configs or live from vCenter through a VIM client, and creating, updating and deleting
 * them. vCenter lookups filter on the subscription id (as SmcPodId) and the display name, escaping
 * single quotes first, and then pick one entry by name. Create/update and delete first add a call
 * log entry and mark it succeeded or failed at the end. On any exception they set the matching
 * resource config to an error state and rethrow a SelbeLixOpError carrying the original message.
 * Some methods use a repository passed in by the caller; others open and dispose their own context
 * from RepositoryFactory.
 */
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.VMware.VimClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using SimpleClient;
using SimpleClient.Providers;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// RepositoryFactory and the admin flag come from the VConnectAbstractService base that the
    /// constructor passes them to.
    /// </summary>
    public class VSphereNetworksService : VConnectAbstractService
    {
        public VSphereNetworksService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin) :
            base(repositoryFactory, isAdmin)
        {

        }

        /// <summary>
        /// Answers from the stored resource config found by name, subscription and resource group;
        /// vCenter is not queried here.
        /// </summary>
        public VCenterVirtualNetworkOut GetVirtualNetwork(string subscriptionId, string resourceGroupName, string networkName)
        {
            using (var context = this.RepositoryFactory.Create())
            {
                var serv = new ResourceConfigsService(false);
                var resConfig =  serv.GetResourceConfigByName(networkName, subscriptionId, resourceGroupName, context);
                // The output is filled from the config, and then NetworkName is set to the name
                // that was asked for, with the config id attached.
                return new VCenterVirtualNetworkOut(resConfig)
                {
                    NetworkName = networkName,
                    ResourceConfigId = resConfig.Id
                };
            }       
        }


        /// <summary>
        /// Lists the names of all networks in the connection's datacenter; a successful call that
        /// yields no list gives an empty list rather than null.
        /// </summary>
        public List<string> GetVSphereNetworks(IVConnectRepository context, int connectionId)
        {
            IVSphereConnectionData connection = context.GetVSphereConnection(connectionId);

            // Uses the same factory arguments as GetVimClient, but is built from the connection
            // loaded here.
            var vimClientLocal = CAVimClientFactory.GetClient(new VSphereConnectionInfo(connection), false, false, null, null, null, null, true);

            var result = vimClientLocal.GetNetworks(connection.Datacenter);
            if (!result.IsSuccess)
            {
                // Failure goes through the Throw helper, with the client's message appended.
                SelbeLixOpError.Throw("Failed to execute GetNetworks: " + result.Message);
            }
            var networkList = result.GetResult<List<VSphereNetworkInfo>>();
            if (networkList == null)
            {
                return new List<string>();
            }

            return networkList.Select(item => item.NetworkName).ToList();
        }

        /// <summary>
        /// Chooses the source by the "VsphereNetworkingV2" product setting: when it is on, the
        /// stored resource config with input.ResourceConfigId is used; when it is off, the live
        /// vCenter entry is used, with tenant fields filled in.
        /// </summary>
        public VCenterVirtualNetworkOut GetVirtualNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            using (var context = this.RepositoryFactory.Create())
            {
                var isNetworkingV2Enabled = ProductSettingsExtensions.GetBoolSetting(EnabledFeatures.ProductSettings, "VsphereNetworkingV2");
                VCenterVirtualNetworkOut virtualNetwork = new VCenterVirtualNetworkOut();

                if (isNetworkingV2Enabled)
                {
                    var serv = new Api.Service.ResourceConfigsService(false);
                    var resConfig =
                       serv.GetResourceConfig(input.ResourceConfigId, context);

                    virtualNetwork = GetNetworkOut(resConfig);
                }
                else
                {
                    // Loaded only for its SubscriptionName, which UpdateNetwork copies onto the
                    // result.
                    var subscriptionData = context.GetSubscriptionData(subscriptionId);
                    virtualNetwork = GetVirtualNetwork(subscriptionId, input.ConnectionId, input.NetworkName);

                    // UpdateNetwork changes the returned object in place, so NetworkName ends up
                    // in device-name form instead of the short name set by the lookup.
                    virtualNetwork = UpdateNetwork(virtualNetwork, subscriptionId, subscriptionData.SubscriptionName,
                    input.ConnectionId, input.CreatedOrUpdatedBy);
                }
                return virtualNetwork;
            }
        }

        /// <summary>
        /// Opens its own context only to load the connection, then queries vCenter for this
        /// subscription's networks whose display name ends with networkName.
        /// </summary>
        public VCenterVirtualNetworkOut GetVirtualNetwork(string subscriptionId, int connectionId, string networkName)
        {
            using (var context = this.RepositoryFactory.Create())
            {
                var connection = context.GetVSphereConnection(connectionId);

                var vimClientLocal = GetVimClient(connection);

                // LIKE '%name' is a suffix match: for networkName "web", both "s1__web" and
                // "myweb" would pass, which is why the result is narrowed again below.
                var filter = string.Format("SmcPodId = '{0}' AND DisplayName LIKE '%{1}'", EscapeFilterValue(subscriptionId), EscapeFilterValue(networkName));

                var result = vimClientLocal.GetTenantNetworks(connection.Datacenter, subscriptionId, filter);
                if (!result.IsSuccess)
                {
                    // The failure message names the network but leaves out result.Message, which
                    // only reaches the event log through this text.
                    var errorMessage = string.Format("Failed to find virtual switch associated with network '{0}'", networkName);
                    EventLogLogger.LogError(errorMessage);
                    throw new SelbeLixOpError(errorMessage);
                }
                var networks = result.GetResult<List<VCenterVirtualNetworkOut>>();
                // Several networks can share the suffix, so only a name equal to networkName, or
                // ending in "__" or "/" (the path CheckAndGetVConnectNetworkName gives) followed
                // by networkName, is taken.
                var network = networks == null ? null : networks.FirstOrDefault(n => n != null && n.NetworkName != null &&
                    (string.Equals(n.NetworkName, networkName, StringComparison.OrdinalIgnoreCase) ||
                     n.NetworkName.EndsWith("__" + networkName, StringComparison.OrdinalIgnoreCase) ||
                     n.NetworkName.EndsWith("/" + networkName, StringComparison.OrdinalIgnoreCase)));
                if (network == null)
                {
                    throw new SelbeLixOpError(string.Format("Network '{0}' associated with virtual switch was not found.", networkName));
                }
                // Connection id and type are stamped on, and the name is reset to the short form
                // the caller gave, so the result does not carry the full vCenter name.
                network.ConnectionId = connectionId;
                network.ConnectionType = ConnectionTypeEnum.VSphere;
                network.NetworkName = networkName;
                return network;
            }
        }

        /// <summary>
        /// Unlike the IConnectionData overload, this returns null rather than an empty list when
        /// vCenter yields no list; otherwise each entry goes through UpdateNetwork.
        /// </summary>
        public List<VCenterVirtualNetworkOut> GetTenantNetworks(IVConnectRepository context, string subscriptionId, string subscriptionName, int connectionId, string subAdmin)
        {
            var connection = context.GetVSphereConnection(connectionId);


            var tenantNetworks = GetVSphereTenantNetworks(subscriptionId, connection);
            if (tenantNetworks == null)
                return null;

            return tenantNetworks.Select(item => UpdateNetwork(item, subscriptionId, subscriptionName,
                connectionId, subAdmin)).ToList();
        }

        /// <summary>
        /// Shared by both GetTenantNetworks overloads. The subscription id serves both as the pod
        /// id argument and as the SmcPodId filter value.
        /// </summary>
        private List<VCenterVirtualNetworkOut> GetVSphereTenantNetworks(string smcPodId, IVSphereConnectionData connection)
        {
            var vimClientLocal = GetVimClient(connection);

            var filter = string.Format("SmcPodId = '{0}'", EscapeFilterValue(smcPodId));

            var result = vimClientLocal.GetTenantNetworks(connection.Datacenter, smcPodId, filter);
            if (!result.IsSuccess)
            {
                var errorMessage = string.Format("Failed to get details about tenant networks associated with connection '{0}': {1}", connection.ConnectionName, result.Message);
                EventLogLogger.LogError(errorMessage);
                SelbeLixOpError.Throw(errorMessage);
            }
            // This line is reached only when Throw does not leave the method; a successful call
            // may still yield null here.
            return result.GetResult<List<VCenterVirtualNetworkOut>>();
        }

        /// <summary>
        /// Doubles single quotes so a value cannot end the quoted filter literal, e.g. "a'b"
        /// becomes "a''b"; null stays null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the output straight from a stored config, with ResourceName as the network name.
        /// </summary>
        public VCenterVirtualNetworkOut GetNetworkOut(ResourceConfigData networkConfig)
        {
            return new VCenterVirtualNetworkOut(networkConfig)
            {
                ResourceConfigId = networkConfig.Id,
                NetworkName = networkConfig.ResourceName
            };
        }
        /// <summary>
        /// Wraps a generic connection as vSphere connection info and returns only the display part
        /// of each tenant network name.
        /// </summary>
        public List<string> GetTenantNetworks(IConnectionData pc, string subscriptionId)
        {
            IVSphereConnectionData connection = new VSphereConnectionInfo(pc);
            var tenantNetworks = GetVSphereTenantNetworks(subscriptionId, connection);
            if (tenantNetworks == null)
                return new List<string>();

            // Each name must contain "__" for FormUIName to index into it.
            return tenantNetworks.Select(FormUIName).ToList();
        }

        private string FormUIName(VCenterVirtualNetworkOut tenantNetwork)
        {
            return FormUIName(tenantNetwork.NetworkName);
        }

        private string FormUIName(string displayName)
        {
            // Keeps the text between the first "__" and any second one, e.g. "s1__web" gives
            // "web". A name with no "__" splits into one element, so index 1 throws.
            return displayName.Split(new[] { "__" }, StringSplitOptions.None)[1];
        }

        private static ICAVimClient GetVimClient(IVSphereConnectionData connection)
        {
            return CAVimClientFactory.GetClient(new VSphereConnectionInfo(connection), false, false, null, null, null, null, true);
        }

        /// <summary>
        /// Mutates and returns the same instance: the name is rebuilt from the subscription id and
        /// current name, tenant and connection fields are set, and status is forced to Completed.
        /// </summary>
        private VCenterVirtualNetworkOut UpdateNetwork(VCenterVirtualNetworkOut network, string smcPodId, string smcPodName,
            int connectionId, string subAdmin)
        {
            network.NetworkName = TenantNetworkFormat.GetNetworkDeviceName(smcPodId, network.NetworkName);
            network.SubscriptionId = smcPodId;
            network.SubscriptionName = smcPodName;
            network.ConnectionId = connectionId;
            network.ConnectionType = ConnectionTypeEnum.VSphere;
            network.ConfigStatus = ResourceConfigOperationStatus.Completed;
            network.UserId = subAdmin;
            return network;
        }


        /// <summary>
        /// Order matters: the call log is opened first so that every failure after it is recorded.
        /// vCenter is changed before the resource config is touched, so a failed vCenter call
        /// leaves the config only marked Failed.
        /// </summary>
        public OperationResultOut CreateOrUpdateNetwork(IVConnectRepository context, string subscriptionId, VCenterNetworkInput input, ResourceConfigData resourceConfig)
        {
            VSphereNetworkInfo network = null;
            // Also used as the operation name in the call log entry.
            var opName = input.IsCreateMode ? "CreateNetwork" : "UpdateNetwork";
            var logsRepository = new CallLogsRepository((VConnectDataContext)context);
            var callLog = logsRepository.AddCallLog(subscriptionId, input.CreatedOrUpdatedBy, opName, input.NetworkName);

            try
            {
                network = new VSphereNetworkInfo()
                {
                    VirtualSwitchName = input.VirtualSwitchName,
                    NumPorts = input.NumPorts,
                    ConfigVersion = input.ConfigVersion,
                    Id = input.Id
                };

                var vSphereClient = GetVSphereClient(context, input.ConnectionId, ConnectionTypeEnum.VSphere);
                // vCenter gets the full name derived from the input name and subscription, while
                // later lookups use the short input.NetworkName.
                network.NetworkName = VirtualNetworksHelper.CheckAndGetVConnectNetworkName(input.NetworkName, subscriptionId);
                // A passed-in config supplies the resource config name; without one, the input's
                // DisplayName is used.
                var resConfigName = resourceConfig != null ? resourceConfig.ResourceName : input.DisplayName;
                var result = vSphereClient.CreateOrUpdateNetwork(subscriptionId, network, input.IsCreateMode, resConfigName);


                if (!result.IsSuccess)
                {
                    throw new SelbeLixOpError(result.Message);
                }

                // Re-reads the network from vCenter after the change so that ConfigVersion, which
                // is stored with the config properties below, matches what vCenter now holds.
                var networkOut = GetVirtualNetwork(subscriptionId, input.ConnectionId, input.NetworkName);
                network.ConfigVersion = networkOut.ConfigVersion;

                // May still be null if no config has the matching name; the update below then does
                // nothing.
                resourceConfig = AddResourceConfigIfRequired(subscriptionId, input, context, resourceConfig);
                UpdateNetworkInResourceConfig(resourceConfig, network, context, input.NetworkName);

                logsRepository.UpdateCallLog(callLog.TrackingId, false, null);
                return new OperationResultOut()
                {
                    IsSuccess = true
                };

            }
            catch (Exception ex)
            {
                // resourceConfig is the parameter value, or the looked-up one if the exception
                // came after the lookup; a null config is skipped.
                UpdateResourceConfigStatus(resourceConfig, ResourceConfigOperationStatus.Failed, ResourceConfigState.Error, context);

                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing for a null config, so callers may pass one that was never found.
        /// </summary>
        void UpdateResourceConfigStatus(ResourceConfigData resourceConfig, ResourceConfigOperationStatus status, ResourceConfigState state, IVConnectRepository context)
        {
            if (resourceConfig == null)
                return;
            ResourceConfigsService resConfigService = new ResourceConfigsService(false);
            resConfigService.UpdateResourceConfigOpStatus(resourceConfig, status, state, context);
        }

        /// <summary>
        /// Marks the config Completed and Active and then stores the network's properties. If the
        /// stored name differs from resourceName, it is renamed first.
        /// </summary>
        void UpdateNetworkInResourceConfig(ResourceConfigData resourceConfig, VSphereNetworkInfo network, IVConnectRepository context, string resourceName)
        {
            if (resourceConfig == null)
                return;

            if (resourceConfig.ResourceName != resourceName)
                resourceConfig.ResourceName = resourceName;

            ResourceConfigsService resConfigService = new ResourceConfigsService(false);
            resConfigService.UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.Completed, ResourceConfigState.Active, context);
            resConfigService.UpdateResourceConfigProperties(resourceConfig, network, context);

        }

        /// <summary>
        /// Throws a plain Exception when the connection is missing; the callers' catch blocks turn
        /// it into a SelbeLixOpError with the same message.
        /// </summary>
        private VSphereClient GetVSphereClient(IVConnectRepository context, int connectionId, ConnectionTypeEnum connectionType)
        {
            IVSphereConnectionData connection = context.GetVSphereConnection(connectionId);
            if (connection == null)
            {
                throw new Exception("Failed to get connection information");
            }
            return new VSphereClient(connection);
        }
        /// <summary>
        /// The config is marked Deleting before the delete script runs and Deleted after it. If
        /// anything fails, including the script, the catch marks it FailedDeleting with state
        /// Error.
        /// </summary>
        public OperationResultOut DeleteNetwork(string subscriptionId, VCenterNetworkInput input, IVConnectRepository context, ResourceConfigData resourceConfig)
        {
            var logsRepository = new CallLogsRepository((VConnectDataContext)context);
            var callLog = logsRepository.AddCallLog(subscriptionId, input.CreatedOrUpdatedBy, "DeleteNetwork", input.NetworkName);
            try
            {
                IVSphereConnectionData connection = context.GetVSphereConnection(input.ConnectionId);

                var networkName = VirtualNetworksHelper.CheckAndGetVConnectNetworkName(input.NetworkName, subscriptionId);

                // Without a switch name, it is looked up through the input-based
                // GetVirtualNetwork, so the product setting decides whether it comes from the
                // stored config or from vCenter.
                if (string.IsNullOrEmpty(input.VirtualSwitchName))
                {
                    var res = GetVirtualNetwork(subscriptionId, input);
                    input.VirtualSwitchName = res.VirtualSwitchName;
                }
                resourceConfig = AddResourceConfigIfRequired(subscriptionId, input, context, resourceConfig);
                UpdateResourceConfigStatus(resourceConfig, ResourceConfigOperationStatus.Deleting, ResourceConfigState.Deleted, context);

                // The script gets the full vCenter name built above, not input.NetworkName.
                var onDelete = new OnDeleteNetwork(connection, networkName, input.VirtualSwitchName);

                // Runs through the shared script helper with this service's RepositoryFactory
                // rather than the context passed in.
                var executionResult = ScriptExecutionHelper.ExecuteScriptOperation<ScriptResult>(RepositoryFactory, onDelete);

                if (!executionResult.IsSuccess)
                {
                    throw new SelbeLixOpError(executionResult.Message);
                }

                UpdateResourceConfigStatus(resourceConfig, ResourceConfigOperationStatus.Deleted, ResourceConfigState.Deleted, context);

                logsRepository.UpdateCallLog(callLog.TrackingId, false, null);
                return new OperationResultOut() { IsSuccess = true };
            }
            catch (Exception ex)
            {
                UpdateResourceConfigStatus(resourceConfig, ResourceConfigOperationStatus.FailedDeleting, ResourceConfigState.Error, context);
                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                throw new SelbeLixOpError(ex.Message);
            }

        }
        /// <summary>
        /// Returns the given config unchanged if there is one. Otherwise it returns the first
        /// VirtualNetwork config of the subscription whose ResourceName matches, or null; nothing
        /// is created here.
        /// </summary>
        ResourceConfigData AddResourceConfigIfRequired(string subscriptionId, VCenterNetworkInput networkInput, IVConnectRepository context, ResourceConfigData resourceConfig)
        {
            if (resourceConfig != null)
                return resourceConfig;

            ResourceConfigsService resConfigService = new ResourceConfigsService(false);

            // Create mode matches on NetworkName, because a new config would be named after it;
            // update and delete match on DisplayName.
            string displayName = networkInput.IsCreateMode ? networkInput.NetworkName : networkInput.DisplayName;

            return resConfigService.GetResourceConfigs(subscriptionId, ResourceConfigType.VirtualNetwork, context).FirstOrDefault(f => f.ResourceName == displayName);

        }

    }
}
