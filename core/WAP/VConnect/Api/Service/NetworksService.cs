namespace SelbeLix.WAP.VConnect.Api.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Data;
    using Data.ResourceConfigs;

    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Common;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.ResourceConfig;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Persistence.Sql;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;

    /// <summary>
    /// This class provides functionality around Virtual Network (V-Net) 
    /// management.
    /// For each platform there is a "sub-service class" (VSphereNetworksService,
    /// AzureNetworksService, SpfVmCloudNetworksService) that holds the code related to that platform.
    /// Generic code across these is put into this class so that it can be used by all.
    /// </summary>
    public class NetworksService : VConnectAbstractService
    {
        /// <summary>
        /// Instantiates the NetworksService class with the given V-con repository factory.
        /// </summary>
        /// <param name="repositoryFactory">The V-Connect repository factory.</param>
        /// <param name="isAdmin">boolean value to tell if the user is admin.</param>
        public NetworksService(
            IVConnectRepositoryFactory repositoryFactory,
            bool isAdmin)
            : base(repositoryFactory, isAdmin)
        {
        }


        public NetworksService(
            IVConnectOpsProviderRepositoryFactory repositoryFactory,
            bool isAdmin)
            : base(repositoryFactory, isAdmin)
        {
        }
        /// <summary>
        /// Gets all <see cref="VirtualNetworkOut"/> for the specified subscription with the given subscription id
        /// </summary>
        /// <param name="subscriptionId">The System Subs id.</param>
        /// <returns>List of  <see cref="VirtualNetworkOut"/></returns>
        public List<VirtualNetworkOut> GetNetworks(string subscriptionId)
        {
            // Every early exit below returns this same empty list rather than null, so callers,
            // including the quota check, always get a list.
            var virtualNetworks = new List<VirtualNetworkOut>();

            // In demo mode no repository is opened and the subscription reports no networks.
            if (Utils.IsDemoMode)
            {
                return virtualNetworks;
            }

            using (var context = RepositoryFactory.Create())
            {
                // When the tenant networks tab is hidden, the subscription reports no networks.
                // This also means the quota check in ValidateNetworkQuota counts zero.
                if (context.IsHideTenantNetworksTab())
                {
                    return virtualNetworks;
                }

                // An unknown subscription id yields an empty list, not an error.
                var subscriptionData = context.GetSubscriptionData(subscriptionId);
                if (subscriptionData == null)
                {
                    return virtualNetworks;
                }

                var subscriptionName = subscriptionData.SubscriptionName;
                var ownerId = subscriptionData.AdminId;
                // The email request model lists networks from stored resource configs only.
                // Otherwise the platforms are queried live through each provisioning-enabled
                // connection, scoped to the subscription admin.
                if (EnabledFeatures.ProductSettings.GetBoolSetting(ProductSettingsCategory.EmailRequestModel, false))
                {
                    virtualNetworks = GetSystemCreatedNetworks(context, subscriptionId, subscriptionName);
                }
                else
                {
                    virtualNetworks = GetSystemCreatedNetworks(context, subscriptionId, subscriptionName, ownerId);
                }
            }
            return virtualNetworks;
        }

        /// <summary>
        /// Builds the list from stored network resource configs for the subscription, without
        /// contacting any platform.
        /// </summary>
        private List<VirtualNetworkOut> GetSystemCreatedNetworks(IVConnectRepository context, string subscriptionId, string subscriptionName)
        {
            var resourceConfigService = new ResourceConfigsService(false);
            var resourceConfigs = resourceConfigService.GetResourceConfigs(subscriptionId, ResourceConfigType.VirtualNetwork, context);

            // Each config must have a ResourceGroup, since Convert reads its Name.
            var networks = resourceConfigs.Select(rc => Convert(rc, subscriptionName)).ToList();

            return networks;
        }

        /// <summary>
        /// Queries each provisioning-enabled connection of the subscription and merges the networks
        /// they return. Connections that IsDuplicateConnection matches to an earlier one are
        /// skipped, so the same networks are not listed twice.
        /// </summary>
        private List<VirtualNetworkOut> GetSystemCreatedNetworks(IVConnectRepository context, string subscriptionId, string subscriptionName, string adminId)
        {
            // Connection is eagerly included because the filter and the duplicate check both read
            // it.
            var subConnections = ((IVConnectDataContext)context).SubscriptionConnections
                    .Include("Connection")
                    .Where(sc => sc.SubscriptionId == subscriptionId && sc.Connection.IsEnabledForProvisioning)
                    .ToList();

            var networks = new List<VirtualNetworkOut>();

            // The query filters on a single subscription id, so this dictionary only ever holds
            // that one key. Its list is the connections already accepted.
            var subToVmmConnectionsDict = new Dictionary<string, List<PlatformConnectionData>>();
            foreach (var subConnData in subConnections)
            {
                // The first connection is accepted without a duplicate check. Each later one is
                // compared against all accepted so far.
                if (subToVmmConnectionsDict.ContainsKey(subConnData.SubscriptionId))
                {
                    if (IsDuplicateConnection(subToVmmConnectionsDict, subConnData))
                    {
                        continue;
                    }
                    subToVmmConnectionsDict[subConnData.SubscriptionId].Add(subConnData.Connection);
                }
                else
                {
                    subToVmmConnectionsDict[subConnData.SubscriptionId] = new List<PlatformConnectionData>() { subConnData.Connection };
                }
                
                // Only accepted connections reach this call. A skipped duplicate contributes no
                // networks.
                var connDetails = GetConnectionDetails(context, subscriptionId, subscriptionName, subConnData.ConnectionId, subConnData.ConnectionType, adminId);
                if (connDetails != null)
                {
                    networks.AddRange(connDetails);
                }                
            }

            return networks;
        }

        /// <summary>
        /// Dispatches on connection type to the matching platform service and casts its results to
        /// VirtualNetworkOut. A type not listed in the switch yields an empty list.
        /// </summary>
        private List<VirtualNetworkOut> GetConnectionDetails(IVConnectRepository context, string subscriptionId, string subscriptionName, int connectionId, ConnectionTypeEnum connectionType, string adminId)
        {
            List<VirtualNetworkOut> networkDetails = new List<VirtualNetworkOut>();
            // Any exception from a platform is logged and swallowed. The list stays empty, so one
            // unreachable connection does not fail the whole listing.
            try
            {
                switch (connectionType)
                {
                    case ConnectionTypeEnum.VSphere:
                        var vmmNetworksService = new VSphereNetworksService(this.RepositoryFactory, false);
                        networkDetails = vmmNetworksService.GetTenantNetworks(context, subscriptionId, subscriptionName, connectionId, adminId).Select(d => (VirtualNetworkOut)d).ToList();
                        break;
                    case ConnectionTypeEnum.Azure:
                        var azureNetworksService = new AzureNetworksService(this.RepositoryFactory, false);
                        networkDetails = azureNetworksService.GetTenantNetworks(context, subscriptionId, subscriptionName, connectionId).Select(d => (VirtualNetworkOut)d).ToList();
                        break;
                    case ConnectionTypeEnum.SpfVmCloud:
                        var spfVmCloudNetworksService = new SpfVmCloudNetworksService(this.RepositoryFactory, false);
                        // No admin id is passed for this platform, unlike the VMM case.
                        networkDetails = spfVmCloudNetworksService.GetTenantNetworks(context, subscriptionId, subscriptionName, connectionId, null).Select(d => (VirtualNetworkOut)d).ToList();
                        break;
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError(string.Format("Error Retrieving networks: {0}", ex.Message));
            }
            return networkDetails;
        }


        /// <summary>
        /// This function is used to check whether the current subscription connection item is
        /// duplicate with the other items in the dictionary.
        /// </summary>
        /// <param name="subConnectionsDict">Dictionary containing the existing items.</param>
        /// <param name="subConnData">Subscription connection data item currently being processed.</param>
        /// <returns>True if it is a duplicate entry; else false</returns>
        public bool IsDuplicateConnection(Dictionary<string, List<PlatformConnectionData>> subConnectionsDict, SubscriptionConnectionsData subConnData)
        {
            // The subscription id must already be a key in the dictionary, or the indexer below
            // throws KeyNotFoundException.
            var connectionInfo = subConnData.Connection;
            var isDuplicateConnection = false;
            var existingItems = subConnectionsDict[subConnData.SubscriptionId];
            // Loads the connection's custom properties, decrypting when IsEncrypted is set, before
            // it is wrapped for comparison.
            connectionInfo.GetCustomProperties(connectionInfo.IsEncrypted);
            // A connection type not listed here is never treated as a duplicate.
            switch (connectionInfo.ConnectionType)
            {
                case ConnectionTypeEnum.VSphere:
                    var hyperVConnnection = new VSphereConnectionInfo(connectionInfo);
                    if (existingItems.Any(c => new VSphereConnectionInfo(c).IsDuplicateConnection(hyperVConnnection)))
                    {
                        isDuplicateConnection = true;
                    }
                    break;
                case ConnectionTypeEnum.SpfVmCloud:
                    var spfVmCloudConnection = new SpfVmCloudConnection(connectionInfo);
                    if (existingItems.Any(c => new SpfVmCloudConnection(c).IsDuplicateConnection(spfVmCloudConnection)))
                    {
                        isDuplicateConnection = true;
                    }
                    break;
                case ConnectionTypeEnum.Azure:
                    var azureConnection = new AzureConnection(connectionInfo);
                    if (existingItems.Any(c => new AzureConnection(c).IsDuplicateConnection(azureConnection)))
                    {
                        isDuplicateConnection = true;
                    }
                    break;
            }
            return isDuplicateConnection;
        }

        /// <summary>
        /// Maps a stored network resource config to the output shape. ResourceGroup must not be
        /// null.
        /// </summary>
        private VirtualNetworkOut Convert(ResourceConfigData resourceCofigData, string subscriptionName)
        {
            return new VirtualNetworkOut()
            {
                Id = resourceCofigData.Id,
                NetworkName = resourceCofigData.ResourceName,
                SubscriptionId = resourceCofigData.SubscriptionId,
                SubscriptionName = subscriptionName,
                ConnectionId = resourceCofigData.ConnectionId,
                ConnectionType = resourceCofigData.ConnectionType,
                ConfigStatus = resourceCofigData.OperationStatus,
                ResourceGroupName = resourceCofigData.ResourceGroup.Name
            };
        }

        /// <summary>
        /// Gets a V-Con virtual network details given the tenant subscription-Id, resource group name and virtual network name.
        /// </summary>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <param name="resourceGroupName">Name of the resource group where network resides.</param>
        /// <param name="networkName">The virtual network name.</param>
        /// <returns>The VirtualNetworkOut.</returns>
        public VCenterVirtualNetworkOut GetVCenterVirtualNetwork(string subscriptionId, string resourceGroupName, string networkName)
        {
            var vmmNetworksService = new VSphereNetworksService(this.RepositoryFactory, false);
            var networkdetails = vmmNetworksService.GetVirtualNetwork(subscriptionId, resourceGroupName, networkName);
            return networkdetails;
        }

        /// <summary>
        /// Gets a V-Con virtual network details given the input object.
        /// </summary>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <param name="input">The virtualNetworkInput.</param>
        /// <returns>The VirtualNetworkOut.</returns>
        public VCenterVirtualNetworkOut GetVCenterVirtualNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            var vmmNetworksService = new VSphereNetworksService(this.RepositoryFactory, false);
            var networkdetails = vmmNetworksService.GetVirtualNetwork(subscriptionId, input);
            return networkdetails;
        }

        public SpfVirtualNetworkOut GetSpfVirtualNetwork(string subscriptionId, SpfNetworkInput input)
        {
            var spfNetworkService = new SpfVmCloudNetworksService(this.RepositoryFactory, false);
            var networkdetails = spfNetworkService.GetVirtualNetwork(subscriptionId, input);
            return networkdetails;
        }

        public AzureVirtualNetworkOut GetAzureVirtualNetwork(string subscriptionId, AzureNetworkInput input)
        {
            var azureNetworksService = new AzureNetworksService(this.RepositoryFactory, false);
            var networkdetails = azureNetworksService.GetVirtualNetwork(subscriptionId, input);
            return networkdetails;
        }

        /// <summary>
        /// Creates or Update a VCenter network.
        /// </summary>
        /// <param name="input">The virtualNetworkInput.</param>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <returns></returns>
        public OperationResultOut CreateOrUpdateVMwareNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {
                // This is the same condition CreateOrGetResourceConfig uses for its create path.
                // The quota is therefore checked before any resource config row is added, and
                // updates never hit the quota.
                if (input.IsCreateMode && input.ResourceConfigId == 0)
                {
                    this.ValidateNetworkQuota(context, subscriptionId, input.ConnectionId, ConnectionTypeEnum.VSphere);
                }

                // Returns null when not in create mode and ResourceConfigId is zero. The platform
                // service then receives a null config.
                var resourceConfig = CreateOrGetResourceConfig(input, subscriptionId, context);
                var vmmNetworksService = new VSphereNetworksService(this.RepositoryFactory, false);
                var operationResult = vmmNetworksService.CreateOrUpdateNetwork(context, subscriptionId, input, resourceConfig);
                return operationResult;
            }
        }

        /// <summary>
        /// This function is used to create or get resource config.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="subscriptionId"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResourceConfigData CreateOrGetResourceConfig(NetworkInput input, string subscriptionId, IVConnectRepository context)
        {
            // Creates a new network resource config, or loads an existing one for an update. In
            // both paths the name must not already be taken in the subscription and resource
            // group.
            ResourceConfigData resourceConfig;

            var resourceConfigService = new ResourceConfigsService(false);

            // Create mode with a non-zero ResourceConfigId falls through to the update path and
            // loads that config instead of adding one.
            if (input.IsCreateMode && input.ResourceConfigId == 0)
            {
                this.ValidateNetworkOverlap(context, subscriptionId, input.ResourceGroupName, input.NetworkName, resourceConfigService);
                var resourceConfigData = new ResourceConfigIn
                {
                    ResourceName = input.NetworkName,
                    ResourceType = ResourceConfigType.VirtualNetwork,
                    SubscriptionId = subscriptionId,
                    ResourceGroupName = input.ResourceGroupName,
                    ConnectionId = input.ConnectionId,
                    ConnectionType = input.ConnectionType,
                    CreatedOrUpdatedByUser = input.CreatedOrUpdatedBy,
                    UITemplateId = input.NetworkTemplateId
                };

                resourceConfig = resourceConfigService.AddResourceConfig(resourceConfigData, context);
            }
            else
            {
                // Not create mode and no config id, so there is nothing to load.
                if (input.ResourceConfigId == default(int))
                {
                    return null;
                }
                resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);

                // The uniqueness check runs only on a rename. Keeping the same name would
                // otherwise match the config itself and throw.
                if (resourceConfig.ResourceName != input.NetworkName)
                {
                    this.ValidateNetworkOverlap(context, subscriptionId, input.ResourceGroupName, input.NetworkName, resourceConfigService);
                }
            }
            return resourceConfig;
        }

        /// <summary>
        /// Creates or Update a Azure network.
        /// </summary>
        /// <param name="input">The virtualNetworkInput.</param>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <returns></returns>
        public OperationResultOut CreateOrUpdateAzureNetwork(string subscriptionId, AzureNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {
                if (input.IsCreateMode && input.ResourceConfigId == 0)
                {
                    this.ValidateNetworkQuota(context, subscriptionId, input.ConnectionId, ConnectionTypeEnum.Azure);
                }
                var resourceConfig = CreateOrGetResourceConfig(input, subscriptionId, context);
                var networksService = new AzureNetworksService(this.RepositoryFactory, false);
                var operationResult = networksService.CreateOrUpdateNetwork(context, subscriptionId, resourceConfig, input);
                return operationResult;
            }
        }

        /// <summary>
        /// Creates or Update a SPF Vm network.
        /// </summary>
        /// <param name="input">The virtualNetworkInput.</param>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <returns></returns>
        public OperationResultOut CreateOrUpdateSpfNetwork(string subscriptionId, SpfNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {
                if (input.IsCreateMode && input.ResourceConfigId == 0)
                {
                    this.ValidateNetworkQuota(context, subscriptionId, input.ConnectionId, ConnectionTypeEnum.SpfVmCloud);
                }
                var resourceConfig = CreateOrGetResourceConfig(input, subscriptionId, context);
                var networksService = new SpfVmCloudNetworksService(this.RepositoryFactory, false);
                var operationResult = networksService.CreateOrUpdateSpfNetwork(context, subscriptionId, input, resourceConfig);
                return operationResult;
            }
        }

        /// <summary>
        /// Throws when the subscription already has as many networks as its quota allows. A
        /// negative quota means no limit, and a quota of 0 blocks every creation. Example: quota 5
        /// and 5 listed networks throws, while 4 listed networks passes.
        /// </summary>
        private void ValidateNetworkQuota(IVConnectRepository context, string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            // Assumes the subscription exists, since the result is dereferenced without a null
            // check.
            var totalAllowedNetworksForSubscription = context.GetSubscriptionData(subscriptionId).TotalNetworksQuota;

            // The count comes from GetNetworks, which opens its own repository. Whatever that
            // method filters out or returns empty for is not counted.
            var networks = GetNetworks(subscriptionId);
            if ((totalAllowedNetworksForSubscription >= 0) && networks != null && networks.Count >= totalAllowedNetworksForSubscription)
            {
                throw new SelbeLixOpError(string.Format(Constants.OverallQuotaForSubscriptionFmt, totalAllowedNetworksForSubscription));
            }
        }

        /// <summary>
        /// Throws when a created network resource config with this name already exists in the same
        /// subscription and resource group.
        /// </summary>
        private void ValidateNetworkOverlap(IVConnectRepository context, string subscriptionId, string resourceGroupName, string networkName, ResourceConfigsService resourceConfigService)
        {
            var resourceConfig = resourceConfigService.GetCreatedResourceConfigByName(networkName, subscriptionId, resourceGroupName, ResourceConfigType.VirtualNetwork, context);
            if (resourceConfig != null)
            {
                // The message is formatted with the subscription id, not the network name.
                throw new SelbeLixOpError(string.Format(Constants.DuplicateNetworkFmt, subscriptionId));
            }
        }

        /// <summary>
        /// Delete a V-Con virtual network in vmm, resoruce config and model
        /// 1. Delete the network in vmm (does not raise error)
        /// 2. Delete the network resource config ( does not raise an error)
        /// 3. Delete the network model ( raises error if fails)
        /// </summary>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <param name="input">The virtual Network Input</param>
        /// <returns>The OperationResultOut</returns>
        public OperationResultOut DeleteVMWareNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {

                ResourceConfigData resourceConfig = null;
                var resourceConfigService = new ResourceConfigsService(false);
                var vmmNetworksService = new VSphereNetworksService(this.RepositoryFactory, false);

                // When ResourceConfigId is zero or negative, no config is loaded and the platform
                // delete receives null.
                if (input.ResourceConfigId > 0)
                {
                    resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);
                }

                var operationResult = vmmNetworksService.DeleteNetwork(subscriptionId, input, context, resourceConfig);
                return operationResult;
            }
        }

        /// <summary>
        /// Deletes an Azure virtual network in vmm, resource config and model
        /// 1. Delete the network in vmm (does not raise error)
        /// 2. Delete the network resource config ( does not raise an error)
        /// 3. Delete the network model ( raises error if fails)
        /// </summary>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <param name="input">The virtual Network Input</param>
        /// <returns>The OperationResultOut</returns>
        public OperationResultOut DeleteAzureNetwork(string subscriptionId, AzureNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {

                ResourceConfigData resourceConfig = null;
                var resourceConfigService = new ResourceConfigsService(false);
                var networksService = new AzureNetworksService(this.RepositoryFactory, false);

                // When ResourceConfigId is zero or negative, no config is loaded and the platform
                // delete receives null.
                if (input.ResourceConfigId > 0)
                {
                    resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);
                }

                var operationResult = networksService.DeleteNetwork(subscriptionId, input, context, resourceConfig);
                return operationResult;
            }
        }

        /// <summary>
        /// Deletes an Spf network in vmm, resource config and model
        /// 1. Delete the network in vmm (does not raise error)
        /// 2. Delete the network resource config ( does not raise an error)
        /// 3. Delete the network model ( raises error if fails)
        /// </summary>
        /// <param name="subscriptionId">The tenant subscription Identifier.</param>
        /// <param name="input">The virtual Network Input</param>
        /// <returns>The OperationResultOut</returns>
        public OperationResultOut DeleteSpfNetwork(string subscriptionId, SpfNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {
                ResourceConfigData resourceConfig = null;
                var networksService = new SpfVmCloudNetworksService(this.RepositoryFactory, false);
                var resourceConfigService = new ResourceConfigsService(false);

                // When ResourceConfigId is zero or negative, no config is loaded and the platform
                // delete receives null.
                if (input.ResourceConfigId > 0)
                {
                    resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);
                }
                var operationResult = networksService.DeleteNetwork(subscriptionId, input, context, resourceConfig);
                return operationResult;
            }
        }
    }
}
