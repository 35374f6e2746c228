/*
 * Keeps a subscription's connection rows in step with the connection list of its plan. Each valid
 * incoming connection gets its row, created if missing, and its lists are stored as custom
 * properties. Rows whose connection is no longer listed are removed, but only if no live VM config
 * of the subscription still uses it. All changes are saved once at the end.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas
{
    /// <summary>
    /// Works on the repository it is given and saves it itself, so callers must not expect to batch
    /// its changes with their own.
    /// </summary>
    internal class SubscriptionConnectionsUpdater
    {
        private readonly IVConnectRepository _dbContext;

        public SubscriptionConnectionsUpdater(IVConnectRepository dbContext)
        {
            _dbContext = dbContext;
        }

        public void UpdateSubscriptionConnections(string subscriptionId, ICollection<ConnectionDetailedInfo> connectionInfos)
        {
            // Existing rows are loaded once. Rows added in the loop are not in this list, so the
            // removal pass below checks only rows that existed before the call.
            var subConnections = _dbContext.SubscriptionConnections.Where(s => s.SubscriptionId == subscriptionId).ToList();
            foreach(var connInfo in connectionInfos)
            {
                // Null entries and entries of Unknown type are not stored.
                if (connInfo == null || connInfo.ConnectionType == Public.Contracts.ConnectionTypeEnum.Unknown)
                    continue;

                // A missing list is replaced by an empty one, so the stored property is
                // overwritten with an empty list and nothing from the previous plan remains.
                var networks = connInfo.Networks != null ? connInfo.Networks : new List<string>();
                var backupConnections = connInfo.BackupConnections != null ? connInfo.BackupConnections : new List<string>();
                var storages = connInfo.Storages != null ? connInfo.Storages : new List<string>();
                var vmTemplates = connInfo.VMTemplates != null ? connInfo.VMTemplates : new List<ApiClient.DataContracts.VM.VMTemplateBasicInfo>();
                var resTemplates = connInfo.ResourceTemplates != null ? connInfo.ResourceTemplates : new List<DataContracts.ResourceTemplates.ResourceTemplateBasicInfo>();

                // A row is matched on both connection id and type, so the same id under two types
                // means two separate rows.
                var subConnData = subConnections.FirstOrDefault(s => s.ConnectionId == connInfo.ConnectionId && s.ConnectionType == connInfo.ConnectionType);
                if (subConnData == null)
                {
                    // The entity returned by Add is the one being tracked, so the properties set
                    // below are saved with the new row.
                    subConnData=_dbContext.SubscriptionConnections.Add(new SubscriptionConnectionsData
                        {
                            ConnectionId = connInfo.ConnectionId,
                            ConnectionType = connInfo.ConnectionType,
                            SubscriptionId = subscriptionId,
                        });
                }

                // Each list is stored under the name of the matching ConnectionDetailedInfo
                // member.
                subConnData.SerializeAndSetCustomProperty(nameof(ConnectionDetailedInfo.Networks), networks, false, null);
                subConnData.SerializeAndSetCustomProperty(nameof(ConnectionDetailedInfo.Storages), storages, false, null);
                subConnData.SerializeAndSetCustomProperty(nameof(ConnectionDetailedInfo.BackupConnections), backupConnections, false, null);

                subConnData.SerializeAndSetCustomProperty(nameof(ConnectionDetailedInfo.VMTemplates), vmTemplates, false, null);

                subConnData.SerializeAndSetCustomProperty(nameof(ConnectionDetailedInfo.ResourceTemplates), resTemplates, false, null);

                SetBackupProperties(connInfo, subConnData);
            }

            //remove the non-existing
            List<SubscriptionConnectionsData> scToRemove = new List<SubscriptionConnectionsData>();
            // Only nulls are dropped here, so an existing row that matches an Unknown-type entry
            // is kept even though the loop above does not update it.
            var connectionsToKeep = connectionInfos.Where(cdi => cdi != null).ToList();
            foreach (var sc in subConnections)
            {
                if (!connectionsToKeep.Any(cdi => cdi.ConnectionId == sc.ConnectionId && cdi.ConnectionType == sc.ConnectionType))
                {
                    // Counts the subscription's VM configs on this connection id that are not in
                    // the Deleted state.
                    var count = _dbContext.VMConfigDatas.Count(vm => (vm.ConnectionId == sc.ConnectionId) && (vm.SubscriptionId == sc.SubscriptionId) && (vm.CurrentState != ResourceConfigState.Deleted));
                    // The exception is thrown before SaveChanges, so none of the adds or removals
                    // of this call are saved by it.
                    if (count > 0)
                        throw new SelbeLix.WAP.Common.SelbeLixOpError(
                            $"Connection '{sc.Connection.ConnectionName} ({sc.ConnectionId})' can not be removed from the plan because subscription '{sc.SubscriptionId}' has resources associated with the connection. Associated VM Configs: '{count}'.");

                    scToRemove.Add(sc);                    
                }
            }

            // Rows are collected first and removed together after the scan.
            _dbContext.SubscriptionConnections.RemoveRange(scToRemove);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Only VCenter and SpfVmCloud rows get a backup flag; other connection types are left as
        /// they are.
        /// </summary>
        private static void SetBackupProperties(ConnectionDetailedInfo pc, SubscriptionConnectionsData subConnData)
        {
            switch (pc.ConnectionType)
            {
                case Public.Contracts.ConnectionTypeEnum.VCenter:

                    // IsBackupEnabled is compared with true, so a null value stores false; for
                    // example, a VCenter entry with no value gets IsVMwareBackupsEnabled = false.
                    if (pc.IsBackupEnabled == true)
                        subConnData.SerializeAndSetCustomProperty(nameof(SubscriptionBackupConnectionInfo.IsVMwareBackupsEnabled), true, false, null);
                    else
                        subConnData.SerializeAndSetCustomProperty(nameof(SubscriptionBackupConnectionInfo.IsVMwareBackupsEnabled), false, false, null);

                    break;
                case Public.Contracts.ConnectionTypeEnum.SpfVmCloud:

                    // Same rule for Hyper-V clouds, stored under IsHyperVBackupsEnabled.
                    if (pc.IsBackupEnabled == true)
                        subConnData.SerializeAndSetCustomProperty(nameof(SubscriptionBackupConnectionInfo.IsHyperVBackupsEnabled), true, false, null);
                    else
                        subConnData.SerializeAndSetCustomProperty(nameof(SubscriptionBackupConnectionInfo.IsHyperVBackupsEnabled), false, false, null);

                    break;
            }
        }
    }
}
