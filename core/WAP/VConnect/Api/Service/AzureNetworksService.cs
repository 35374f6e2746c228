/*
 * Reads, lists, creates, updates and deletes Azure virtual networks for a subscription, using ARM
 * clients built from a stored platform connection. Every Azure call works in a resource group
 * named from the subscription id and the connection's default location with spaces removed, so
 * each method must build that name the same way to find networks made by the others. Async SDK
 * calls run through Task.Run and are blocked on with .Result, so their failures arrive wrapped in
 * AggregateException and are unwrapped before being rethrown as SelbeLixOpError. Create, update
 * and delete first add a call log entry and then move the matching resource config through its
 * status values; listing returns only networks tagged as managed here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Hyak.Common;
using Microsoft.Azure;
using Microsoft.Azure.Management.Network;
using Microsoft.Azure.Management.Network.Models;

using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;

using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;

using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Declares no fields of its own: repository access and the admin flag come from the base, and
    /// each Azure client is built fresh per call from a connection record.
    /// </summary>
    public class AzureNetworksService : VConnectAbstractService
    {

        public AzureNetworksService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
            : base(repositoryFactory, isAdmin)
        {
        }

        /// <summary>
        /// Has two sources chosen by a product setting. With Config.useResourceConfig on, the
        /// result is built from the stored resource config named by input.ResourceConfigId and
        /// Azure is not called. Otherwise the network is read live from Azure through
        /// input.ConnectionId. The context is disposed when the method returns.
        /// </summary>
        public AzureVirtualNetworkOut GetVirtualNetwork(string subscriptionId, AzureNetworkInput input)
        {
            using (var context = RepositoryFactory.Create())
            {
                // The second argument is the fallback value, so unless the setting says otherwise
                // the live Azure path is taken.
                bool isConfig = EnabledFeatures.ProductSettings.GetBoolSetting("Config.useResourceConfig", false);
                var azureVirtualNetwork = new AzureVirtualNetworkOut();
                if (isConfig)
                {
                    ResourceConfigsService resourceConfigSrv = new ResourceConfigsService(false);
                    var networkConfig = resourceConfigSrv.GetResourceConfig(input.ResourceConfigId, context);
                    azureVirtualNetwork = GetNetworkOut(networkConfig);
                }
                else
                {
                    // Supplies the subscription name that is stamped onto the returned network.
                    var subscriptionData = context.GetSubscriptionData(subscriptionId);
                    azureVirtualNetwork = GetNetwork(context, subscriptionId, subscriptionData.SubscriptionName, input.ConnectionId, input.NetworkName);
                }
                return azureVirtualNetwork;
            }
        }

        /// <summary>
        /// Copies the config through the output's constructor, then sets the config id and uses the
        /// config's resource name as the network name.
        /// </summary>
        public AzureVirtualNetworkOut GetNetworkOut(ResourceConfigData networkConfig)
        {
            return new AzureVirtualNetworkOut(networkConfig)
            {
                ResourceConfigId = networkConfig.Id,
                NetworkName = networkConfig.ResourceName
            };
        }

        /// <summary>
        /// Builds an ARM helper from the connection's AAD application id, password, subscription
        /// and tenant, then blocks until the async client is ready; Task.Run runs the await on a
        /// thread-pool thread, not on the caller's context.
        /// </summary>
        public NetworkResourceProviderClient GetAzureNetworkClient(AzureConnection connection)
        {
            var armHelper = new ArmHelper(connection.AADApplicationId, connection.AADApplicationPassword, connection.SubscriptionGuid, connection.AADSubscriptionTenantId);
            var networkClient = System.Threading.Tasks.Task.Run<NetworkResourceProviderClient>(async () =>
            {
                return await armHelper.GetNetworkManagementClient();
            }).Result;
            return networkClient;
        }

        /// <summary>
        /// Reads one network by name and maps only its first address prefix and first subnet; other
        /// prefixes and subnets are dropped. Any failure, including a network with no subnets,
        /// becomes a SelbeLixOpError.
        /// </summary>
        private AzureVirtualNetworkOut GetNetwork(IVConnectRepository context, string subscriptionId, string subscriptionName, int connectionId, string networkName)
        {
            try
            {
                var connection = new AzureConnection(context.GetPlatformConnection(connectionId));
                var networkClient = GetAzureNetworkClient(connection);
                // Example: subscription "abc" with location "West Europe" gives the group
                // "abc-WestEurope".
                var resourceGroup = subscriptionId + "-" + connection.DefaultLocation.Replace(" ", String.Empty);

                var network = Task.Run(async () =>
                {
                    return await networkClient.VirtualNetworks.GetAsync(resourceGroup, networkName);
                }).Result.VirtualNetwork;

                var azureNetworkObj = new AzureVirtualNetworkOut
                {
                    NetworkName = network.Name,
                    AddressSpace = network.AddressSpace.AddressPrefixes[0].ToString(),
                    Subnets = network.Subnets[0].AddressPrefix.ToString(),
                    SubnetName = network.Subnets[0].Name,
                };
                return UpdateNetworkOutDetails(azureNetworkObj, subscriptionId, subscriptionName, connectionId);
            }
            catch (Exception ex)
            {
                // Failures from Task.Run(...).Result arrive as AggregateException, so the inner
                // exception's message is used when there is one.
                throw new SelbeLixOpError((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Lists the managed networks for a stored connection and stamps each with the
        /// subscription, the connection and a CreatedSuccessfully status, so anything found in
        /// Azure is reported as created.
        /// </summary>
        public List<AzureVirtualNetworkOut> GetTenantNetworks(IVConnectRepository context, string subscriptionId, string subscriptionName, int connectionId)
        {
            try
            {
                var connectionData = context.GetPlatformConnection(connectionId);
                // The private overload already filters to managed networks and returns an empty
                // list when the resource group does not exist.
                return GetTenantNetworks(subscriptionId, connectionData).Select(n => UpdateNetworkOutDetails(n, subscriptionId, subscriptionName, connectionId)).ToList();
            }
            catch (Exception ex)
            {
                // The message names the Azure connection type and is written to the event log
                // before SelbeLixOpError.Throw.
                var m = string.Format(AppConstants.CannotListNetworksErrorMsg, ConnectionTypeEnum.Azure, ex.Message);
                EventLogLogger.LogError(m);
                SelbeLixOpError.Throw(m);
                return new List<AzureVirtualNetworkOut>();
            }
        }

        /// <summary>
        /// Get Networks directly from Azure
        /// </summary>
        private List<AzureVirtualNetworkOut> GetTenantNetworks(string subscriptionId, IConnectionData connectionData)
        {
            var connection = new AzureConnection(connectionData);
            var networkClient = GetAzureNetworkClient(connection);
            // Same group rule as GetNetwork and CreateOrUpdateNetwork, so listing looks in the
            // group where networks are created.
            var resourceGroup = subscriptionId + "-" + connection.DefaultLocation.Replace(" ", String.Empty);

            var networks = new List<AzureVirtualNetworkOut>();
            try
            {
                VirtualNetworkListResponse networksListResponse = Task.Run(async () =>
                {
                    return await networkClient.VirtualNetworks.ListAsync(resourceGroup);
                }).Result;

                // Only networks carrying the ManagedBy tag with the SelbeLix identifier are
                // returned. CreateOrUpdateNetwork writes that same tag.
                foreach (VirtualNetwork net in networksListResponse.VirtualNetworks)
                {
                    if (!net.Tags.ContainsKey(AppConstants.ManagedByTag) || net.Tags[AppConstants.ManagedByTag] != AppConstants.SelbeLixIdentifier)
                    {
                        continue;
                    }
                   
                    // As in GetNetwork, only the first address prefix and first subnet are
                    // reported.
                    var azureNetwork = new AzureVirtualNetworkOut
                    {
                        NetworkName = net.Name,
                        AddressSpace = net.AddressSpace.AddressPrefixes[0].ToString(),
                        Subnets = net.Subnets[0].AddressPrefix.ToString(),
                        SubnetName = net.Subnets[0].Name
                    };

                    networks.Add(azureNetwork);
                }

                return networks;
            }
            catch (Exception ex)
            {
                // A resource group not made yet holds no networks. Any other failure while listing
                // is reported to the caller, with the Azure message unwrapped from the AggregateException.
                var cloudException = (ex.InnerException ?? ex) as CloudException;
                if (cloudException != null && cloudException.Error != null && cloudException.Error.Code == "ResourceGroupNotFound")
                {
                    // Returns the list still empty, since the failure came from the list call
                    // itself.
                    return networks;
                }
                throw new SelbeLixOpError((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Changes the given object in place and returns it, which lets it run inside Select. The
        /// type is set to Azure and the status to CreatedSuccessfully whatever state any stored
        /// config holds.
        /// </summary>
        private AzureVirtualNetworkOut UpdateNetworkOutDetails(AzureVirtualNetworkOut output, string subscriptionId, string subscriptionName, int connectionId)
        {
            output.SubscriptionId = subscriptionId;
            output.SubscriptionName = subscriptionName;
            output.ConnectionId = connectionId;
            output.ConnectionType = ConnectionTypeEnum.Azure;
            output.ConfigStatus = ResourceConfigOperationStatus.CreatedSuccessfully;
            return output;
        }

        /// <summary>
        /// Get Networks directly from Azure
        /// </summary>
        public List<string> GetTenantNetworks(IConnectionData pc, string subscriptionId)
        {
            return this.GetTenantNetworks(subscriptionId, pc).Select(n => n.NetworkName).ToList();
        }

        #region Create And Delete Network

        /// <summary>
        /// Steps run in this order: add a call log entry, create or update the network in Azure,
        /// resolve the resource config (the one given, or one looked up by connection and network
        /// name), mark it created with the network's properties, then close the log as a success.
        /// On any failure, including Azure reporting one, the config is marked Failed with state
        /// Error, the log is closed with the error, and a wrapped SelbeLixOpError is thrown.
        /// </summary>
        public OperationResultOut CreateOrUpdateNetwork(IVConnectRepository context, string subscriptionId, ResourceConfigData resourceConfig, AzureNetworkInput input)
        {
            //Update Log
            var operation = input.IsCreateMode ? CallLogOperationNames.CreateNetwork : CallLogOperationNames.UpdateNetwork;
            // The repository is cast to the concrete data context; a context of any other type
            // makes this cast throw before a call log exists.
            var repoLogs = new CallLogsRepository((Api.DataContext.VConnectDataContext)context);
            var callLog = repoLogs.AddCallLog(subscriptionId, input.CreatedOrUpdatedBy, operation, input.NetworkName);

            AzureConnection connection;
            ArmHelper armHelper;
            Dictionary<string, string> tags;
            string resourceGroupName;
            AzureNetworkInfo networkInfo;
            try
            {
                connection = new AzureConnection(context.GetPlatformConnection(input.ConnectionId));
                armHelper = new ArmHelper(connection.AADApplicationId, connection.AADApplicationPassword, connection.SubscriptionGuid, connection.AADSubscriptionTenantId);

                // The group name is written back onto input and then copied into networkInfo, so
                // both carry the same value.
                input.ResourceGroupName = (subscriptionId + "-" + connection.DefaultLocation).Replace(" ", String.Empty);
                // These tags record the owning subscription and user; GetTenantNetworks later
                // lists only networks whose ManagedBy tag holds this identifier.
                tags = new Dictionary<string, string>
                {
                    { AppConstants.WAPSubscriptionIdTag, subscriptionId },
                    { AppConstants.TenantUserIdTag, input.WAPUserId },
                    { AppConstants.ManagedByTag, AppConstants.SelbeLixIdentifier }
                };
                networkInfo = new AzureNetworkInfo
                {
                    Name = input.NetworkName,
                    AddressSpace = input.AddressSpace,
                    SubnetName = input.SubnetName,
                    Subnets = input.Subnets,
                    WAPSubscriptionId = subscriptionId,
                    WAPUserId = input.WAPUserId,
                    ResourceGroupName = input.ResourceGroupName,
                    Location = connection.DefaultLocation
                };
                var operationResult = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await armHelper.CreateOrUpdateNetwork(networkInfo, connection.DefaultLocation, tags);
                }).Result;
                // The config is resolved after the Azure call but before the success check, so the
                // catch below can mark it Failed even when Azure reported a failure. It is null
                // when nothing matches, and the status updates then do nothing.
                resourceConfig = UpdateResourceConfigAndGet(subscriptionId, input, context, resourceConfig);

                if (!operationResult.IsSuccess)
                {
                    var errorOpr = input.IsCreateMode ? AppConstants.CreateNetworkOpr : AppConstants.ModifyNetworkOpr;
                    // Thrown inside the try, so the catch below wraps it again; the final message
                    // nests this text inside FailedToUpdateNetworkOpr.
                    throw new SelbeLixOpError(string.Format(AppConstants.NetworkOperationStatusTxt, errorOpr, operationResult.ErrorMessage));
                }
                else
                {
                    // Reached only on success: renames the config to the network name if needed,
                    // marks it Created and stores the network properties.
                    UpdateResourceConfigReso(resourceConfig, networkInfo, context, input.NetworkName);
                }

                // false with a null message records success; the catch passes true with the error
                // text.
                repoLogs.UpdateCallLog(callLog.TrackingId, false, null);
                return new OperationResultOut { IsSuccess = true };
            }
            catch (Exception ex)
            {
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.Failed, ResourceConfigState.Error, context);
                repoLogs.UpdateCallLog(callLog.TrackingId, true, string.Format(AppConstants.ReadableErrMsgTxt, ex.Message));
                var errorOpr = input.IsCreateMode ? AppConstants.CreateNetworkOpr : AppConstants.ModifyNetworkOpr;
                throw new SelbeLixOpError(string.Format(AppConstants.FailedToUpdateNetworkOpr, errorOpr, ex.Message));
            }
        }

        /// <summary>
        /// Deletes the network from the subscription's resource group and records progress on the
        /// matching resource config: DeleteInProgress before the Azure call, DeletedSuccessfully
        /// after it. A NotFound CloudException counts as already deleted; any other failure marks
        /// the config DeleteFailed with state Error, records the error in the call log and is
        /// rethrown.
        /// </summary>
        public OperationResultOut DeleteNetwork(string subscriptionId, AzureNetworkInput input, IVConnectRepository context, ResourceConfigData resourceConfig)
        {
            //Update Log
            var repoLogs = new CallLogsRepository((Api.DataContext.VConnectDataContext)context);
            var callLog = repoLogs.AddCallLog(subscriptionId, input.CreatedOrUpdatedBy, CallLogOperationNames.DeleteNetwork, input.NetworkName);
            
            try
            {
                var connection = new AzureConnection(context.GetPlatformConnection(input.ConnectionId));
                var networkClient = GetAzureNetworkClient(connection);
                var netName = input.NetworkName;
                // The config is resolved and marked DeleteInProgress before Azure is touched, so
                // the stored status shows a delete under way until one of the later updates
                // replaces it.
                resourceConfig = UpdateResourceConfigAndGet(subscriptionId, input, context, resourceConfig);
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.DeleteInProgress, ResourceConfigState.Configuring, context);

                var resourceGroup = (subscriptionId + "-" + connection.DefaultLocation).Replace(" ", String.Empty);
                // This call does not go through Task.Run, so an exception it throws reaches the
                // outer catch as is, where a CloudException with code NotFound is treated as
                // already deleted.
                var networkInfo = networkClient.VirtualNetworks.Get(resourceGroup, netName);
                if (networkInfo != null)
                {
                    try
                    {
                        var networkResponse = System.Threading.Tasks.Task.Run(async () =>
                        {
                            return await networkClient.VirtualNetworks.DeleteAsync(resourceGroup, netName);
                        }).Result;
                    }
                    catch (Exception ex)
                    {
                        // Rethrown as SelbeLixOpError. The outer catch then treats it as a
                        // failure, never as NotFound.
                        throw new SelbeLixOpError(string.Format("Network {0} is not removed. {1}", netName, ex.InnerException.Message));
                    }
                }
                // Also reached when Get returns null, so a network that is not there is reported
                // as deleted; the state stays Configuring here.
                UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.DeletedSuccessfully, ResourceConfigState.Configuring, context);

                repoLogs.UpdateCallLog(callLog.TrackingId, false, null);
                return new OperationResultOut { IsSuccess = true };
            }
            catch (Exception ex)
            {
                // The exception is not unwrapped here, so only exceptions thrown outside Task.Run
                // can match NotFound.
                var cloudException = ex as CloudException;
                if (cloudException != null && cloudException.Error != null && cloudException.Error.Code == "NotFound")
                {
                    UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.DeletedSuccessfully, ResourceConfigState.Configuring, context);
                    EventLogLogger.LogWarning("Expected to delete resource group but it was not found.");
                    return new OperationResultOut { IsSuccess = true };
                }
                else
                {
                    UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.DeleteFailed, ResourceConfigState.Error, context);
                    repoLogs.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                    throw new SelbeLixOpError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Accepts a null config so callers can pass on a lookup that found nothing.
        /// </summary>
        private void UpdateResourceConfigOpStatus(ResourceConfigData resourceConfig, ResourceConfigOperationStatus status, ResourceConfigState state, IVConnectRepository context)
        {
            if (resourceConfig == null) return;

            var configSrv = new ResourceConfigsService(false);
            configSrv.UpdateResourceConfigOpStatus(resourceConfig, status, state, context);
        }

        private void UpdateResourceConfigReso(ResourceConfigData resourceConfig, AzureNetworkInfo networkInfo, IVConnectRepository context, string resourceName)
        {

            if (resourceConfig == null) return;
            // Renames the stored config to the given network name, so a later lookup by connection
            // and name in UpdateResourceConfigAndGet finds it.
            if (resourceConfig.ResourceName != resourceName) { resourceConfig.ResourceName = resourceName; }
            var configSrv = new ResourceConfigsService(false);
            // The status is written before the properties taken from networkInfo.
            configSrv.UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.CreatedSuccessfully, ResourceConfigState.Created, context);
            configSrv.UpdateResourceConfigProperties(resourceConfig, networkInfo, context);

        }

        /// <summary>
        /// Returns the given config unchanged when there is one. Otherwise it returns the first
        /// VirtualNetwork config of the subscription that has the same connection id and resource
        /// name, or null if there is none. With duplicates, FirstOrDefault takes whichever the
        /// repository returns first.
        /// </summary>
        private ResourceConfigData UpdateResourceConfigAndGet(string subscriptionId, AzureNetworkInput input, IVConnectRepository context, ResourceConfigData resourceConfig)
        {
            if (resourceConfig != null)
            {
                return resourceConfig;
            }
            var configSrv = new ResourceConfigsService(false);
            var config = configSrv.GetResourceConfigs(subscriptionId, ResourceConfigType.VirtualNetwork, context).FirstOrDefault(x => x.ConnectionId == input.ConnectionId && x.ResourceName == input.NetworkName);
            return config;
        }
        #endregion Create And Delete Network

    }

}
