/*
 * Reads the SPF virtual machines that belong to a subscription's owner unit and makes the
 * subscription their owner wherever it is not already. It then converts each one to a
 * SimpleClient.VMInfo and passes the list to VMConnectionSyncProcessor. The ownership updates
 * happen while the list is being built, so they run before the shared sync processor starts.
 */
using System;
using System.Collections.Generic;
using SimpleClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;

namespace SelbeLix.WAP.VConnect.Api.Tasks.Sync
{
    internal class SpfConnectionSyncProcessor
    {
        #region Static Functions

        public static void SyncForSubscription(IVConnectRepositoryFactory p_repositoryFactory,
            SubscriptionData p_Subscription,
            PlatformConnectionData p_Connection,
            List<OperationLogData> p_OperationLog,
            IVConnectRepository repositoryOverride)
        {
            EventLogLogger.LogInfo("SubscriptionSyncService:: Started EXECUTED for Subsciption: {0} and Connection Name: {1} with Id: {2}", p_Subscription.SubscriptionId, p_Connection.ConnectionName, p_Connection.ConnectionId);

            // Use SDK to get VM info
            SpfVmCloudConnectionProvider connectionProvider = SpfVmRuntimeDataFinder.GetSpfVmCloudConnectionProvider(p_repositoryFactory, p_Connection);

            var defaultSpfConnection = new SpfVmCloudConnection(p_Connection);
            
            List<SimpleClient.VMInfo> vms;
            {
                // The owner unit id is the admin's user role id, a dash, the global tenant prefix,
                // a dash, and the subscription id.
                string ownerUnitId = defaultSpfConnection.GetUserRoleId(p_Subscription.AdminId) + "-" + SpfVmCloudConnection.GlobalSecureTenantIdPrefix + "-" + p_Subscription.SubscriptionId;
                var spfVMs = connectionProvider.GetVirtualMachines(defaultSpfConnection.VmmStampId, ownerUnitId, p_Subscription.SubscriptionId);

                vms = new List<SimpleClient.VMInfo>();

                foreach (var spfVm in spfVMs)
                {
                    // Update owner role for existing VMs
                    if (spfVm.OwnerRoleId == null || spfVm.OwnerRoleId != new Guid(p_Subscription.SubscriptionId))
                    {
                        connectionProvider.UpdateOwner(Guid.Parse(p_Subscription.SubscriptionId), spfVm.Name);
                    }

                    // Unlike the Azure path, no custom properties are copied. Convert.ToInt16
                    // throws an OverflowException for a CPU count above 32767.
                    VMInfo info = new VMInfo()
                    {
                        UniqueId = spfVm.UniqueId,
                        VMName = spfVm.Name,
                        ConfigMemoryMB = Convert.ToInt64(spfVm.Memory),
                        ConfigNumCpu = Convert.ToInt16(spfVm.CPUCount)
                    };

                    vms.Add(info);
                }
            }

            var vmsyncprocessor = new VMConnectionSyncProcessor(p_Connection, p_Subscription, p_OperationLog, repositoryOverride);
            // The same sync processor as the Azure path finishes the work, so the two differ only
            // in how the VM list is built.
            vmsyncprocessor.SyncForSubscription(vms, false);

            EventLogLogger.LogInfo("SubscriptionSyncService:: Completed task for Subsciption: {0} and Connection Name: {1} with Id: {2}", p_Subscription.SubscriptionId, p_Connection.ConnectionName, p_Connection.ConnectionId);
        }

        #endregion
    }
}
