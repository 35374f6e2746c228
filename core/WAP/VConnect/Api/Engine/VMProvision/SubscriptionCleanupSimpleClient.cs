/*
 * Deletes a subscription's resource pool on one vSphere connection through SimpleClient, using the
 * subscription id as the entity name. On success it gives the pool's reserved CPU and memory from
 * the matching SubscriptionHosts row back to the connection and removes that row. On failure it
 * only logs a warning. It returns the deletion result and calls no SaveChanges, so the caller must
 * save.
 */
using System.Linq;


using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.License;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Engine.VMProvision
{
    public class SubscriptionCleanupSimpleClient
    {
        public  bool Cleanup(SubscriptionData subscription, VConnectDataContext context, VSphereConnectionData hc)
        {
            var sc = new SimpleClient.SimpleClient(hc.HostServerUrl, hc.UserName, hc.Password, hc.IsNotDisableSSO, hc.IsNotIgnoreCert);

            string e = "";
            var success = sc.DeleteManagedEntity(subscription.SubscriptionId, ref e);
            if(!success)
            {
                EventLogLogger.LogWarning("Error Deleting Resource Pool: {0} on Host: {1}. Error: --> {2}", subscription.SubscriptionId, hc.HostServerUrl, e);
            } else
            {
                var mh = context.SubscriptionHosts.FirstOrDefault(s => s.SubscriptionId == subscription.SubscriptionId && s.VSphereConnectionId == hc.ConnectionId);
                if(mh != null)
                {
                    // give the reservation back
                    hc.AvailableCPUMHz += mh.RPReservedCpuMHZ;
                    hc.AvailableMemoryMB += mh.RPReservedMemoryMB;
                    context.SubscriptionHosts.Remove(mh);
                }
            }

            return success;
        }
    }
}
