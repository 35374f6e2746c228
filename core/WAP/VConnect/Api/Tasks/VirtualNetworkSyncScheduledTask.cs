/*
 * Runs every ten minutes to bring each subscription's vCenter virtual network configs in line with
 * the tenant networks vCenter reports. DoProcess opens one repository context for the whole run
 * and walks the vCenter subscription connections. For each one it reads the network names and the
 * connection's existing configs, then creates configs for new names and marks vanished ones
 * deleted, all through ResourceConfigsService on that shared context. Errors are caught per
 * connection.
 */
using System;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceConfig;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    /// <summary>
    /// Keeps the virtual network resource configs of each subscription's vCenter connections in
    /// line with the tenant networks vCenter holds: a network without a config gets one, and an
    /// active config whose network is gone is marked deleted. Tenant network lists are read from
    /// these configs when IsListNetworksFromResourceConfigs is on.
    /// </summary>
    public class VirtualNetworkSyncScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Handed to the base class as the period between runs.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);

        public VirtualNetworkSyncScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "Virtual Network Sync Task", Interval)
        {
        }

        public override void DoProcess()
        {
            // In demo mode nothing is read from vCenter and nothing is written.
            if (Utils.IsDemoMode)
            {
                return;
            }
            var networksService = new VSphereNetworksService(_repositoryFactory, true);
            var configsService = new ResourceConfigsService(false);
            using (var context = _repositoryFactory.Create())
            {
                // Read into a list once, so the loop works on a fixed snapshot of the vCenter
                // subscription connections.
                var subscriptionConnections = context.SubscriptionConnections
                    .Where(sc => sc.ConnectionType == ConnectionTypeEnum.VCenter).ToList();
                foreach (var subscriptionConnection in subscriptionConnections)
                {
                    var subscription = context.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionConnection.SubscriptionId);
                    var connection = context.PlatformConnections.FirstOrDefault(p => p.ConnectionId == subscriptionConnection.ConnectionId && p.ConnectionType == ConnectionTypeEnum.VCenter);
                    // A missing or deleted subscription, or a link whose platform connection isn't
                    // found as a vCenter one, is skipped without logging.
                    if (subscription == null || subscription.IsDeleted || connection == null)
                    {
                        continue;
                    }
                    try
                    {
                        var networkNames = networksService.GetTenantNetworks(connection, subscription.SubscriptionId);
                        // Only configs of this connection count, so the same network name on
                        // another connection of the subscription gets its own config.
                        var configs = configsService.GetResourceConfigs(subscription.SubscriptionId, ResourceConfigType.VirtualNetwork, context)
                            .Where(c => c.ConnectionId == connection.ConnectionId).ToList();
                        // May be null; the new configs then carry no resource group name.
                        var defaultGroup = context.GetDefaultResourceGroup(subscription.SubscriptionId);

                        // A name is added only when no config of this connection, in any state,
                        // carries it. For example, with vCenter networks {A, B} and configs {B
                        // active, C active}, A gets a new config, B is left alone and C is marked
                        // deleted below.
                        foreach (var networkName in networkNames.Where(n => configs.All(c => c.ResourceName != n)))
                        {
                            var config = configsService.AddResourceConfig(new ResourceConfigIn
                            {
                                ResourceName = networkName,
                                ResourceType = ResourceConfigType.VirtualNetwork,
                                SubscriptionId = subscription.SubscriptionId,
                                ConnectionId = connection.ConnectionId,
                                ConnectionType = ConnectionTypeEnum.VCenter,
                                ResourceGroupName = defaultGroup == null ? null : defaultGroup.Name,
                                CreatedOrUpdatedByUser = subscription.AdminId
                            }, context);
                            // A new config is set to Succeeded and Active at once, since its
                            // network already exists in vCenter.
                            configsService.UpdateResourceConfigOpStatus(config, ResourceConfigOperationStatus.Succeeded, ResourceConfigState.Active, context);
                        }

                        // Only Active configs are touched, so a config that is already deleted
                        // isn't updated again on each run.
                        foreach (var config in configs.Where(c => c.CurrentState == ResourceConfigState.Active && !networkNames.Contains(c.ResourceName)))
                        {
                            configsService.UpdateResourceConfigOpStatus(config, ResourceConfigOperationStatus.Deleted, ResourceConfigState.Deleted, context);
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing connection does not stop the others.
                        EventLogLogger.LogError("Virtual network sync failed for subscription {0}, connection {1}: {2}",
                            subscription.SubscriptionId, connection.ConnectionName, ex.Message);
                    }
                }
            }
        }
    }
}
