/*
 * Cleans up a subscription's resources. If any of its VM configs is still in Created state,
 * Cleanup only clears the subscription's resources in the repository and saves, leaving every
 * platform alone. Otherwise it runs OnDeleteRP on each vSphere connection its VMs use, and stops
 * trying a connection once a deletion there succeeds. It stores whether every attempt succeeded in
 * IsCleanupCompletedAfterDelete, then clears the resources and saves.
 */
using System.Linq;
using System;
using System.Collections.Generic;

using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.License;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Engine.VMProvision
{
    public class SubscriptionCleanup
    {
        public void Cleanup(SubscriptionData subscription, IVConnectRepository context)
        {
            var deletedConnectionIds = new List<int>();
            // This early branch leaves IsCleanupCompletedAfterDelete unchanged.
            if (context.VMConfigDatas.Count(vc => vc.SubscriptionId == subscription.SubscriptionId && vc.CurrentState == ResourceConfigState.Created) != 0)
            {
                context.CleanupSubscriptionResources(subscription.SubscriptionId);
                context.SaveChanges();
                return;
            }
            bool success = true;

            //For all VMs in the subscription, delete the corresponding RP on the platform connection.
            //The ConnectionId stored with the VM is used to discover the platform.
            foreach (var vm in context.VMConfigDatas.Where(vc => vc.SubscriptionId == subscription.SubscriptionId).ToList())
            {
                //Skip connections on which the RP was already deleted
                if (deletedConnectionIds.Contains(vm.ConnectionId))
                {
                    continue;
                }
                // A VM with no ConnectionType is treated as vSphere.
                var connectionType = vm.ConnectionType ?? ConnectionTypeEnum.VSphere;

                var pc = context.PlatformConnections.FirstOrDefault(c => c.ConnectionId == vm.ConnectionId && c.ConnectionType == connectionType);
                
                // Non-vSphere connections and VMs with no matching connection row are skipped and
                // do not affect success.
                if (pc == null || (connectionType != ConnectionTypeEnum.VSphere))
                {
                    continue;
                }
                var hc = new VSphereConnectionData(pc);
                var scriptEx = new OnDeleteRP(hc, vm.SubscriptionId, vm.SubscriptionId, 0, 0);
                var sr =
                    VMProvisionExtensions.Execute(context, scriptEx);
                var poolDeleted = sr.IsSuccess;
                var deleteMessage = sr.Message;
                if (!poolDeleted)
                {
                    // One failure sets the flag to false for the whole subscription, but the
                    // repository cleanup below still runs.
                    success = false;
                    EventLogLogger.LogWarning("Error Deleting Resource Pool: {0} on Host: {1}. Error: --> {2}", subscription.SubscriptionId,hc.HostServerUrl,deleteMessage);
                }
                else
                {
                    deletedConnectionIds.Add(vm.ConnectionId);
                }
             
            }
            subscription.IsCleanupCompletedAfterDelete = success;
            context.CleanupSubscriptionResources(subscription.SubscriptionId);

            context.SaveChanges();

        }
    }
}
