/*
 * Manages tenant virtual networks on an SPF VM cloud connection: it reads them, creates or updates
 * them, and deletes them. Reads come from one of two sources, chosen by a product setting: stored
 * resource configs, or the SPF client queried live. Each SPF call first loads the platform
 * connection by id, wraps it in an SpfVmCloudConnection and gets a client from SpfClientFactory.
 * Create, update and delete each write a call log before touching SPF. On success they close the
 * log and move the matching resource config to a final status. On any exception they mark the log
 * and config as failed and rethrow as SelbeLixOpError.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class SpfVmCloudNetworksService : VConnectAbstractService
    {
        public SpfVmCloudNetworksService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
       : base(repositoryFactory, isAdmin)
        {
        }

        /// <summary>
        /// Returns a single network, either rebuilt from the resource config named by
        /// input.ResourceConfigId or fetched live from SPF. The ResourceConfigAPIsInUse setting
        /// decides which source is used, and it is read from the setting on every call.
        /// </summary>
        public SpfVirtualNetworkOut GetVirtualNetwork(string subscriptionId, SpfNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {
                bool isResourceConfigAPISInUse = EnabledFeatures.ProductSettings.GetBoolSetting("ResourceConfigAPIsInUse");


                SpfVirtualNetworkOut networkOut = new SpfVirtualNetworkOut();

                if (isResourceConfigAPISInUse)
                {
                    var resourceConfigService = new ResourceConfigsService(false);
                    var networkConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);
                    networkOut = GetNetworkOut(networkConfig);
                }
                else
                {
                    var tenantSub = context.GetSubscriptionData(subscriptionId);
                    // SingleOrDefault gives null when SPF returns no network for this name and
                    // throws when it returns more than one. The returned NetworkName has already
                    // been rewritten by SetCommonProperties.
                    networkOut = GetTenantNetworks(context, subscriptionId, tenantSub.SubscriptionName, input.ConnectionId, input.NetworkName).SingleOrDefault();
                }
                return networkOut;
            }
        }

        /// <summary>
        /// Lists only the names of the networks SPF offers for the connection's stamp and cloud. A
        /// null answer from SPF becomes an empty list rather than null.
        /// </summary>
        public List<string> GetSpfNetworks(IVConnectRepository context, int connectionId)
        {
            var connection = new SpfVmCloudConnection(context.GetPlatformConnection(connectionId));

            var networks = GetSpfClient(connection).GetPlanNetworks(connection.StampId(), connection.CloudId());

            if (networks == null)
            {
                return new List<string>();
            }

            return networks.Select(m => m.Name).ToList();
        }

        /// <summary>
        /// Turns each live SPF network for the subscription into a SpfVirtualNetworkOut, copying
        /// its subnets one to one. A null networkName is passed on to SPF unchanged. A null SPF
        /// result gives an empty list.
        /// </summary>
        public List<SpfVirtualNetworkOut> GetTenantNetworks(IVConnectRepository context, string subscriptionId, string subscriptionName,
            int connectionId, string networkName = null)
        {
            var connection = new SpfVmCloudConnection(context.GetPlatformConnection(connectionId));

            // Guid.Parse throws a FormatException if subscriptionId is not a GUID string.
            var networks = GetSpfClient(connection).GetNetworks(connection.StampId(), Guid.Parse(subscriptionId), networkName);

            if (networks == null)
            {
                return new List<SpfVirtualNetworkOut>();
            }
            var netList = new List<SpfVirtualNetworkOut>();
            foreach (var net in networks)
            {
                var spfSubnetsList = new List<SpfVirtualSubnet>();
                foreach (var spfSubnets in net.SpfSubnets)
                {
                    var spfSubnetsModel = new SpfVirtualSubnet
                    {
                        SubnetName = spfSubnets.SubnetName,
                        SubnetMask = spfSubnets.SubnetMask,
                        StartingIP = spfSubnets.StartingIP,
                        NumIps = spfSubnets.NumIps,
                    };
                    spfSubnetsList.Add(spfSubnetsModel);
                }
                var netOut = new SpfVirtualNetworkOut
                {
                    NetworkName = net.Name,
                    Description = net.Description,
                    NetworkGuid = net.NetworkGuid != null ? net.NetworkGuid : net.Id.ToString(),
                    LogicalNetworkName = net.LogicalNetworkName,
                    LogicalNetworkId = net.LogicalNetworkId,
                    UserId = (net.CreatedOrUpdatedBy),
                    ConnectionId = connectionId,
                    ConnectionType = ConnectionTypeEnum.SpfVmCloud
                };

                netOut.SpfSubnets.AddRange(spfSubnetsList);

                netList.Add(netOut);

            }

            if (netList == null)
            {
                return null;
            }
            // SetCommonProperties changes each object in place and returns it, so the list holds
            // the same instances.
            return netList.Select(net => SetCommonProperties(net, subscriptionId, subscriptionName, connectionId)).ToList<SpfVirtualNetworkOut>();
        }

        /// <summary>
        /// Stamps subscription and connection data onto a live network. It overwrites the
        /// connection fields that the caller may already have set. ConfigStatus is always
        /// Succeeded, because these networks were read straight from SPF rather than from a pending
        /// config.
        /// </summary>
        private SpfVirtualNetworkOut SetCommonProperties(SpfVirtualNetworkOut networkOut, string subscriptionId, string subscriptionName, int connectionId)
        {

            // Replaces the raw SPF name with the device name that TenantNetworkFormat builds from
            // the subscription id and that name.
            networkOut.NetworkName = TenantNetworkFormat.GetNetworkDeviceName(subscriptionId, networkOut.NetworkName);
            networkOut.SubscriptionId = subscriptionId;
            networkOut.SubscriptionName = subscriptionName;
            networkOut.ConnectionId = connectionId;
            networkOut.ConnectionType = ConnectionTypeEnum.SpfVmCloud;
            networkOut.ConfigStatus = ResourceConfigOperationStatus.Succeeded;

            return networkOut;
        }

        /// <summary>
        /// The constructor fills the object from the config first. The initializer then sets
        /// ResourceConfigId and NetworkName from the config's Id and ResourceName.
        /// UpdateSpfVirtualSubnets runs last, so it sees those values.
        /// </summary>
        public SpfVirtualNetworkOut GetNetworkOut(ResourceConfigData networkConfig)
        {
            var networkOut = new SpfVirtualNetworkOut(networkConfig)
            {
                ResourceConfigId = networkConfig.Id,
                NetworkName = networkConfig.ResourceName,
            };

            networkOut.UpdateSpfVirtualSubnets();

            return networkOut;
        }

        /// <summary>
        /// Lists the tenant's network names with the "_GUID:" prefix part removed, using the
        /// supplied connection data instead of a connection id.
        /// </summary>
        public List<string> GetTenantNetworks(IConnectionData pc, string subscriptionId)
        {
            var connection = new SpfVmCloudConnection(pc);

            var networks = GetSpfClient(connection).GetNetworks(connection.StampId(), Guid.Parse(subscriptionId), null);

            if (networks == null)
            {
                return new List<string>();
            }
            return networks.Select(GetNetworkName).ToList();
        }

        string GetNetworkName(string networkName)
        {
            // Keeps the text between the first "_GUID:" marker and the next marker, if there is
            // one. For example, "a_GUID:web" gives "web". A name without the marker yields a
            // single-element array, so index 1 throws IndexOutOfRangeException.
            return networkName.Split(new[] {"_GUID:" }, StringSplitOptions.None)[1];
        }
        string GetNetworkName(SpfNetworkModel spfNetwork)
        {
            return GetNetworkName(spfNetwork.Name);
        }

        /// <summary>
        /// Creates or updates one SPF VM network and then syncs the result into its resource
        /// config. If resourceConfig is passed as null, it is looked up by input.NetworkGuid. If no
        /// config is found, only SPF and the call log are changed.
        /// </summary>
        public OperationResultOut CreateOrUpdateSpfNetwork(IVConnectRepository context, string subscriptionId, SpfNetworkInput input,
             ResourceConfigData resourceConfig)
        {
            string intent = input.IsCreateMode ? (CallLogOperationNames.CreateNetwork) : (CallLogOperationNames.UpdateNetwork);

            var logsRepository = new CallLogsRepository((VConnectDataContext)context);
            // The log entry is written before any SPF call, so a failure at any later step is
            // recorded against it.
            var callLog = logsRepository.AddCallLog(subscriptionId, input.CreatedOrUpdatedBy, intent, input.NetworkName, null, null, false);

            try
            {
                var connection = new SpfVmCloudConnection(context.GetPlatformConnection(input.ConnectionId));
                var spfClient = GetSpfClientFromConnection(context, input.ConnectionId, ConnectionTypeEnum.SpfVmCloud);

                // The role id joins the user's role id and the subscription with a hyphen. For
                // example, role "r1" and subscription "s1" give "r1-s1".
                var roleID = connection.GetUserRoleId(input.CreatedOrUpdatedBy) + "-" + subscriptionId.ToString();


                // Makes sure the tenant exists before its network is sent. This call uses the
                // connection's VmmStampId and VmmCloudId parsed as GUIDs, while the network call
                // below uses StampId().
                spfClient.CreateOrUpdateTenant(Guid.Parse(connection.VmmStampId),
                                                      Guid.Parse(connection.VmmCloudId),
                                                      Guid.Parse(subscriptionId),
                                                      roleID);
                var spfNetwork = new SpfNetworkModel
                {
                    Description = input.Description,
                    LogicalNetworkId = input.LogicalNetworkId,
                    CreatedOrUpdatedBy = input.CreatedOrUpdatedBy
                };
                // Subnet names come from the network name and a 1-based counter, in input order,
                // and any names on the input subnets are ignored. For example, network "web" with
                // two subnets gives "web-1" and "web-2".
                var snbCount = 1;
                foreach (var subnet in input.SpfSubnets)
                {
                    var subnetname = string.Format("{0}-{1}", input.NetworkName, snbCount);
                    var spfSubnetModel = new SpfSubnetModel
                    {
                        SubnetName = subnetname,
                        SubnetMask = subnet.SubnetMask,
                        StartingIP = subnet.StartingIP,
                        NumIps = subnet.NumIps,

                    };
                    snbCount++;
                    spfNetwork.SpfSubnets.Add(spfSubnetModel);
                }
  
                // In update mode, input.NetworkGuid must parse as a GUID, because it becomes the
                // Id of the network that SPF updates.
                if(!input.IsCreateMode)
                {
                    spfNetwork.Id = Guid.Parse(input.NetworkGuid);
                }
                spfNetwork.Name = VirtualNetworksHelper.CheckAndGetVConnectNetworkName(input.NetworkName, subscriptionId);

                var spfNetworkRes = spfClient.CreateOrUpdateSpfVMNetwork(
                    connection.StampId(), Guid.Parse(subscriptionId),
                    spfNetwork, input.IsCreateMode);

                // A null SPF response counts as failure. The throw is caught below and re-raised
                // with the same message.
                if (spfNetworkRes == null)
                {
                    throw new SelbeLixOpError(WAPOperationErrorI18n.Errors_SpfNetworkCreationFailed);
                }
                // The VM network id and logical network name returned by SPF are copied onto the
                // model before the model is written into the resource config.
                spfNetwork.NetworkGuid = spfNetworkRes.VMNetworkId.ToString();
                spfNetwork.LogicalNetworkName = spfNetworkRes.LogicalNetworkName;

                resourceConfig = GetResourceConfig(subscriptionId, input, context, resourceConfig);

                // Update resource config with network properties.
                UpdateNetworkConfig(resourceConfig, spfNetwork, context, input.NetworkName);

                logsRepository.UpdateCallLog(callLog.TrackingId, false, null);

                return new OperationResultOut
                {
                    IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                // resourceConfig here is either the caller's config or the one found above, if the
                // failure came after the lookup. A null config is skipped. Only ex.Message is
                // carried into the new exception.
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.Failed, ResourceConfigState.Error, context);
                logsRepository.UpdateCallLog(callLog.TrackingId, true, string.Format("Status Message: {0} ", ex.Message));
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Runs only the tenant setup from CreateOrUpdateSpfNetwork, in its own repository context,
        /// with the role id built the same way.
        /// </summary>
        public void CreateOrUpdateTenant(int connectionId, string tenantUserId, string subscriptionId)
        {
            using (var context = RepositoryFactory.Create())
            {
                var connection = new SpfVmCloudConnection(context.GetPlatformConnection(connectionId));

                var spfClient = GetSpfClientFromConnection(context, connectionId, ConnectionTypeEnum.SpfVmCloud);

                var roleID = connection.GetUserRoleId(tenantUserId) + "-" + subscriptionId.ToString();

                spfClient.CreateOrUpdateTenant(Guid.Parse(connection.VmmStampId),
                                                      Guid.Parse(connection.VmmCloudId),
                                                      Guid.Parse(subscriptionId),
                                                      roleID);
            }
        }

        /// <summary>
        /// Deletes a tenant network after checking that no virtual machine uses it. The config goes
        /// to Deleting first, then to Dropped on success or to DeleteFailed and Error on any
        /// exception.
        /// </summary>
        public OperationResultOut DeleteNetwork(string subscriptionId, SpfNetworkInput input, IVConnectRepository context, ResourceConfigData resourceConfig)
        {
            var logsRepository = new CallLogsRepository((VConnectDataContext)context);
            var callLog = logsRepository.AddCallLog(subscriptionId, input.CreatedOrUpdatedBy, CallLogOperationNames.DeleteNetwork,
                                                 input.NetworkName, null, null, false);
            try
            {
                var connection = new SpfVmCloudConnection(context.GetPlatformConnection(input.ConnectionId));

                var spfClient = GetSpfClientFromConnection(context, input.ConnectionId, ConnectionTypeEnum.SpfVmCloud);
                // GetVirtualNetwork opens its own repository context. The GUID it returns is
                // copied onto input so that GetResourceConfig can match the config by it.
                var network = GetVirtualNetwork(subscriptionId, input);
                input.NetworkGuid = network.NetworkGuid;

                resourceConfig = GetResourceConfig(subscriptionId, input, context, resourceConfig);

                // The config is marked Deleting before the VM check. A refusal therefore ends with
                // the catch marking it DeleteFailed and Error.
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.Deleting,
                    ResourceConfigState.Configuring, context);

                // Deletion is refused while any virtual machine on the stamp is attached to this
                // network GUID.
                if (spfClient.IsAnyVirtualMachineHasNetwork(connection.StampId(), Guid.Parse(network.NetworkGuid)))
                {
                    throw new SelbeLixOpError(WAPOperationErrorI18n.Errors_NetworkCannotbeDeletedWhenVirtualMachinesExsits);
                }
                var spfNetworkRes = spfClient.DeleteSpfVMNetwork(
                    connection.StampId(), Guid.Parse(subscriptionId), Guid.Parse(network.NetworkGuid), input.CreatedOrUpdatedBy);
                // A null delete response counts as failure, and the error names the network.
                if (spfNetworkRes == null)
                {
                    throw new SelbeLixOpError(WAPOperationErrorI18n.Errors_SpfNetworkDeletionFailed, input.NetworkName);
                }
                // The state stays Configuring even after the operation status moves to Dropped.
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.Dropped,
                    ResourceConfigState.Configuring, context);

                logsRepository.UpdateCallLog(callLog.TrackingId, false, null);

                return new OperationResultOut
                {
                    IsSuccess = true
                };
            }
            catch (Exception ex)
            {
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.DeleteFailed, ResourceConfigState.Error, context);
                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Builds the connection from its stored platform data and asks the factory for a client.
        /// The connectionType argument is not read.
        /// </summary>
        private ICASpfClient GetSpfClientFromConnection(IVConnectRepository context, int connectionId, ConnectionTypeEnum connectionType)
        {
            var connection = new SpfVmCloudConnection(context.GetPlatformConnection(connectionId));
            return SpfClientFactory.GetSpfClient(connection);
        }

        private ICASpfClient GetSpfClient(SpfVmCloudConnection connection)
        {
            return SpfClientFactory.GetSpfClient(connection);
        }

        /// <summary>
        /// Does nothing when no resource config was found, so callers can pass null safely.
        /// </summary>
        private void UpdateResourceConfigOpStatus(ResourceConfigData resourceConfig, ResourceConfigOperationStatus status,
            ResourceConfigState state, IVConnectRepository context)
        {
            if (resourceConfig == null) return;
            ResourceConfigsService resService = new ResourceConfigsService(false);
            resService.UpdateResourceConfigOpStatus(resourceConfig, status, state, context);
        }

        /// <summary>
        /// Syncs the config's ResourceName to the requested name. It then marks the config
        /// Succeeded and Active before writing the network model's properties into it. A null
        /// config is skipped.
        /// </summary>
        private void UpdateNetworkConfig(ResourceConfigData resourceConfig, SpfNetworkModel network, IVConnectRepository context, string resourceName)
        {
            if (resourceConfig == null) return;
            if(resourceConfig.ResourceName != resourceName)
            {
                resourceConfig.ResourceName = resourceName;
            }
            ResourceConfigsService resService = new ResourceConfigsService(false);
            resService.UpdateResourceConfigOpStatus(resourceConfig,
                ResourceConfigOperationStatus.Succeeded, ResourceConfigState.Active, context);
            resService.UpdateResourceConfigProperties(resourceConfig, network, context);
        }

        /// <summary>
        /// Returns the caller's config if one was given. Otherwise it takes the first
        /// VirtualNetwork config of the subscription that has a non-empty ResourceName and whose
        /// NetworkGuid custom property equals input.NetworkGuid. It returns null when none matches.
        /// </summary>
        private ResourceConfigData GetResourceConfig(string subscriptionId, SpfNetworkInput input, IVConnectRepository context,
            ResourceConfigData resourceConfig)
        {
            if (resourceConfig != null)
                return resourceConfig;

            var resourceConfigService = new ResourceConfigsService(false);
            var networkConfigs = resourceConfigService.GetResourceConfigs(subscriptionId, ResourceConfigType.VirtualNetwork, context)
                                                      .Where(r => !string.IsNullOrEmpty(r.ResourceName))
                                                      .ToList();


            foreach (var networkConfig in networkConfigs)
            {
                // String == compares ordinally and is case-sensitive, so GUID strings that differ
                // only in letter case do not match.
                if (input.NetworkGuid == networkConfig.GetCustomProperty(nameof(SpfNetworkModel.NetworkGuid)))
                {
                    return networkConfig;
                }
            }

            return null;
        }
    }
}
