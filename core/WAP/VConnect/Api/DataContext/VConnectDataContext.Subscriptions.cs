/*
 * Entity Framework queries and updates over subscriptions and the rows tied to them: connection
 * links, permissions, quota links, a per-subscription vUser, and VM configuration and runtime
 * data. Read methods filter a DbSet by subscription id and, for connections, project each row with
 * its loaded Connection into a SubscriptionConnectionInfo. Add, delete and password methods call
 * SaveChanges themselves, but CleanupSubscriptionResources only marks entities for removal, so its
 * changes persist only when SaveChanges later runs on the same context. Quota usage combines the
 * subscription's stored limits with totals summed over its non-deleted VMs.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using System.Linq;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using System.ComponentModel.DataAnnotations;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        #region Subscription Connection


        /// <summary>
        /// The database query ends at ToList and the projection runs in memory, which lets it call
        /// IsExclusiveToTenant on each Connection. Include loads Connection in the same query. Only
        /// connections enabled for provisioning are kept, and the Select is deferred, so each
        /// enumeration builds new info objects.
        /// </summary>
        public IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(string subscriptionId, ConnectionTypeEnum connectionType)
        {
            return SubscriptionConnections.Include("Connection")
                   .Where(s => s.SubscriptionId == subscriptionId &&
                               s.ConnectionType == connectionType &&
                               s.Connection.IsEnabledForProvisioning)
                   .ToList()
                   .Select(sc => new SubscriptionConnectionInfo((ISubscriptionConnectionsData)sc, sc.Connection.ConnectionName, sc.Connection.IsEnabledForServiceRequests, sc.Connection.IsExclusiveToTenant(subscriptionId)));

        }

        public SubscriptionConnectionInfo GetSubscriptionConnectionInfo(string subscriptionId, int subscriptionConnectionId)
        {
            // Single throws when no row matches, including when the link id exists but belongs to
            // another subscription, and also when more than one row matches.
            var o = (from sc in SubscriptionConnections.Include("Connection")
                     where sc.SubscriptionId == subscriptionId && sc.Id == subscriptionConnectionId
                     select sc).Single<SubscriptionConnectionsData>();

            return new SubscriptionConnectionInfo((ISubscriptionConnectionsData)o, o.Connection.ConnectionName, o.Connection.IsEnabledForServiceRequests, o.Connection.IsExclusiveToTenant(subscriptionId));
        }

        /// <summary>
        /// Gets the connections for the subscription, optionally filtered by type
        /// </summary>
        public List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, ConnectionTypeEnum? connectionType = null)
        {
            // A plain ConnectionTypeEnum argument binds to the non-nullable overload, which keeps
            // only provisioning-enabled connections; this overload passes isEnabledOnly false, so
            // disabled connections are included.
            return GetSubscriptionConnectionInfos(subscriptionId, isEnabledOnly: false, connectionType: connectionType);
        }


        public List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, bool isEnabledOnly = false, ConnectionTypeEnum? connectionType = null)
        {
            // We should make sure the subscription still exists
            var subscription = (from s in Subscriptions
                                where s.SubscriptionId == subscriptionId
                                select s).Single<SubscriptionData>();

            var infos = new List<SubscriptionConnectionInfo>();

            // Only the subscription filter runs in SQL; the enabled and type filters below run in
            // memory on each loaded row.
            foreach (var sc in SubscriptionConnections.Include("Connection").Where(s => s.SubscriptionId == subscriptionId))
            {
                // With isEnabledOnly false this check is skipped and connections not enabled for
                // provisioning are kept.
                if (isEnabledOnly == true && sc.Connection.IsEnabledForProvisioning == false) continue;
                if (connectionType.HasValue && connectionType.Value != sc.ConnectionType) continue;

                var info = new SubscriptionConnectionInfo(sc, sc.Connection.ConnectionName, sc.Connection.IsEnabledForServiceRequests, sc.Connection.IsExclusiveToTenant(subscriptionId));
                infos.Add(info);
            }

            // Sorting is by connection name, so links to "beta" and "alpha" come back as alpha,
            // beta.
            return infos.OrderBy(sc => sc.ConnectionName).ToList();
        }



        public SubscriptionConnectionsData AddSubscriptionConnection(string subscriptionId, ConnectionBasicInfo connectionInfo)
        {
            // No duplicate check is made: calling twice with the same connection adds two link
            // rows unless the database rejects the second.
            var newConnection = this.SubscriptionConnections.Add(new SubscriptionConnectionsData()
            {
                ConnectionId = connectionInfo.ConnectionId,
                ConnectionType = connectionInfo.ConnectionType,
                SubscriptionId = subscriptionId,
            });
            this.SaveChanges();
            return newConnection;
        }

        public void DeleteSubscriptionConnection(string subscriptionId, ConnectionBasicInfo connectionInfo)
        {
            // Matches on subscription, connection id and type; FirstOrDefault removes at most one
            // row, and nothing is saved when none matches.
            var scd = this.SubscriptionConnections.FirstOrDefault(s => s.SubscriptionId == subscriptionId && s.ConnectionId == connectionInfo.ConnectionId && s.ConnectionType == connectionInfo.ConnectionType);
            if (scd != null)
            {
                this.SubscriptionConnections.Remove(scd);
                this.SaveChanges();
            }
        }

        public void DeleteSubscriptionConnection(string subscriptionId, int connectionId)
        {
            // Ignores the connection type, so when links of several types share this connection
            // id, only the first one found is removed.
            var scdList = this.SubscriptionConnections.FirstOrDefault(s => s.SubscriptionId == subscriptionId && s.ConnectionId == connectionId);
            if (scdList != null)
            {
                this.SubscriptionConnections.Remove(scdList);
                this.SaveChanges();
            }
        }

        public void DeleteSubscriptionConnection(int subscriptionConnectionId)
        {
            // Looks up by the link's own Id without checking the subscription, so any
            // subscription's link can be removed through this overload.
            var scdList = this.SubscriptionConnections.FirstOrDefault(s => s.Id == subscriptionConnectionId);
            if (scdList != null)
            {
                this.SubscriptionConnections.Remove(scdList);
                this.SaveChanges();
            }
        }

        public List<SubscriptionConnectionsData> GetAvailableConnectionSubscriptions(int connectionId)
        {
            // Returns every link to the connection with its Subscription loaded, whatever that
            // subscription's IsDeleted flag is.
            return (from sc in this.SubscriptionConnections.Include("Subscription")
                    where sc.ConnectionId == connectionId
                    select sc).ToList();
        }


        #endregion

        #region Subscription Permissions

        public DbSet<SubscriptionPermissionData> SubscriptionsPermissions { get; set; }

        public List<SubscriptionPermissionData> GetSubscriptionPermissionsData(string subscriptionId)
        {
            // Returns an empty list when the subscription has no permissions.
            return (from sp in SubscriptionsPermissions
                    where sp.SubscriptionId == subscriptionId
                    select sp).ToList();
        }

        public SubscriptionPermissionData GetSubscriptionPermissionData(string subscriptionId, string permissionName)
        {
            // Returns null when the subscription lacks the named permission.
            return (from sp in SubscriptionsPermissions
                    where sp.SubscriptionId == subscriptionId && sp.PermissionName == permissionName
                    select sp).FirstOrDefault();
        }
        #endregion

        #region Subscription

        public DbSet<SubscriptionData> Subscriptions { get; set; }

        public DbSet<SubscriptionQuotas> SubscriptionQuotas { get; set; }

        public int GetActiveSubscriptionsCount()
        {
            // Deletion is a flag here: only rows with IsDeleted false are counted.
            return Subscriptions.Count(t => t.IsDeleted == false);
        }

        public List<string> GetActiveUsers()
        {
            // Distinct collapses admins, so one admin owning three active subscriptions appears
            // once.
            return Subscriptions.Where(s => s.IsDeleted == false).Select(x => x.AdminId).Distinct().ToList();
        }

        public ISubscriptionData GetSubscriptionData(string subscriptionId)
        {
            // Returns null for an unknown id, unlike the Single lookups above, which throw.
            return (from s in Subscriptions
                    where s.SubscriptionId == subscriptionId
                    select s).FirstOrDefault();
        }

        #endregion

        #region SubscriptionQuotas
        public List<string> GetQuotaLinkedSubscriptionsIds(int? quotaId)
        {
            // Returns the ids of every subscription linked to the given quota.
            return (from s in SubscriptionQuotas
                    where s.QuotaId == quotaId
                    select s.SubscriptionId).ToList();
        }

        public List<int> GetSubscriptionLinkedQuotaIds(string subscriptionId)
        {
            // Returns the ids of every quota linked to the given subscription.
            return (from s in SubscriptionQuotas
                    where s.SubscriptionId == subscriptionId
                    select s.QuotaId).ToList();
        }
        #endregion

        #region SubscriptionHosts

        public DbSet<SubscriptionHostData> SubscriptionHosts { get; set; }

        #endregion

        #region SubscriptionVUser

        public DbSet<SubscriptionVUserData> SubscriptionVUsers { get; set; }

        /// <summary>
        /// Returns null when the subscription has no vUser.
        /// </summary>
        public SubscriptionVUserOut GetSubscriptionVUser(string subscriptionId)
        {
            SubscriptionVUserData userData = (from v in SubscriptionVUsers
                                              where v.SubscriptionId == subscriptionId
                                              select v).FirstOrDefault();
            if (userData != null)
            {
                // Only id, timestamp, subscription id and user name are copied, so neither
                // password field leaves this method.
                return new SubscriptionVUserOut()
                {
                    Id = userData.Id,
                    LastUpdatedTime = userData.LastUpdatedTime,
                    SubscriptionId = subscriptionId,                    
                    UserName = userData.UserName
                };
            }
            return null;
        }

        /// <summary>
        /// Returns false when no vUser exists or a change is already in progress; this method sets
        /// the in-progress flag but never clears it, so a second call returns false and changes
        /// nothing until the flag is cleared elsewhere.
        /// </summary>
        public bool UpdateSubscriptionVUserPassword(string subscriptionId, string newPassowrd)
        {
            var vUserData = SubscriptionVUsers.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
            if (vUserData != null)
            {
                // dont allow password chagne until current reset is complete
                if (vUserData.IsPasswordChangeInProgress == true)
                {
                    return false;
                }
                // The old password must be copied before the next line overwrites it, or
                // PreviousPassword would receive the new value.
                vUserData.PreviousPassword = vUserData.Password;
                vUserData.Password = newPassowrd;
                vUserData.IsPasswordChangeInProgress = true;
                this.SaveChanges();
                return true;
            }

            return false;
        }

        #endregion


        public ISubscriptionQuotaUsage GetSubscriptionQuotaUsageInfo(string subscriptionId)
        {
            // Exposes the same result through the ISubscriptionQuotaUsage interface.
            return GetSubscriptionQuotaUsage(subscriptionId);
        }
        /// <summary>
        /// Throws ArgumentException for an unknown subscription id. For two live VMs with 2 and 4
        /// cores and 4096 and 8192 MB, the result has VMCountUsed 2, CPUCoresUsed 6 and
        /// MemoryMBUsed 12288, with StorageGBUsed summed from GetStorageUsedForVM.
        /// </summary>
        public SubscriptionQuotaUsage GetSubscriptionQuotaUsage(string subscriptionId)
        {
            SubscriptionData subscriptionData = (from s in Subscriptions
                                                 where s.SubscriptionId == subscriptionId
                                                 select s).FirstOrDefault();

            if (subscriptionData == null)
            {
                throw new ArgumentException("Unknown subscription id " + subscriptionId);
            }

            // Filters on CurrentState, so a VM whose DesiredState is Deleted but whose
            // CurrentState is not still counts toward usage. ComputeInstance is included because
            // the loop reads its cores and memory.
            List<VMConfigData> vms = VMConfigDatas.Include("ComputeInstance").Where(vmc => vmc.SubscriptionId == subscriptionId && vmc.CurrentState != ResourceConfigState.Deleted).ToList();

            SubscriptionQuotaUsage usage = new SubscriptionQuotaUsage()
            {
                CPUCoresQuota = subscriptionData.CoresQuota,
                MemoryMBQuota = subscriptionData.MemoryMBQuota,
                StorageGBQuota = subscriptionData.StorageGBQuota,
                VMCountQuota = subscriptionData.TotalVMCountQuota,
                CPUCoresUsed = 0,
                MemoryMBUsed = 0,
                StorageGBUsed = 0,
                VMCountUsed = vms.Count
            };
            vms.ForEach(vm =>
            {
                // GetStorageUsedForVM is called once per VM, so the cost grows with the VM count.
                long storageGB = GetStorageUsedForVM(vm.Id);

                usage.StorageGBUsed += storageGB;
                usage.CPUCoresUsed += vm.ComputeInstance.CPUCores;
                usage.MemoryMBUsed += vm.ComputeInstance.MemoryMB;
            });

            return usage;
        }

        /// <summary>
        /// Removes the subscription's vUser, permissions, connections and VM data
        /// </summary>
        public void CleanupSubscriptionResources(string subscriptionId)
        {
            //delete compute resources
            if (IsDeleteVMsOnSubscriptionDelete())
            {
                // Only when VM deletion on subscription delete is enabled: each config gets
                // DesiredState Deleted, and the first runtime row for it is removed.
                List<VMConfigData> vms = VMConfigDatas.Where(v => v.SubscriptionId == subscriptionId).ToList();
                foreach (var vc in vms)
                {
                    vc.DesiredState = ResourceConfigState.Deleted;
                    VMRuntimeData vr = VMRuntimeDatas.FirstOrDefault(vr1 => vr1.VMConfigDataId == vc.Id);
                    if (vr != null)
                    {
                        this.VMRuntimeDatas.Remove(vr);
                    }
                }
            }

            // remove subscription vUser
            SubscriptionVUserData vUserData = SubscriptionVUsers.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
            if (vUserData != null)
            {
                this.SubscriptionVUsers.Remove(vUserData);
            }

            // Each query is materialised with ToList before its loop, so rows are removed from a
            // list rather than from a query still being read.
            var subPermissions = this.SubscriptionsPermissions.Where(s => s.SubscriptionId == subscriptionId).ToList();
            foreach (var subPermission in subPermissions)
            {
                this.SubscriptionsPermissions.Remove(subPermission);
            }

            //Connections
            var subConnections = this.SubscriptionConnections.Where(s => s.SubscriptionId == subscriptionId).ToList();
            foreach (var subConnection in subConnections)
            {
                this.SubscriptionConnections.Remove(subConnection);
            }

            //VMConfig
            var configDatas = this.VMConfigDatas.Where(v => v.SubscriptionId == subscriptionId).ToList();
            foreach (var configData in configDatas)
            {
                this.VMConfigDatas.Remove(configData);

                // Removes every runtime row linked to this config, including any left by the
                // earlier step, which removed only the first match.
                var runtimeDatas = this.VMRuntimeDatas.Where(vr => vr.VMConfigDataId == configData.Id).ToList();
                foreach (var runtimeData in runtimeDatas)
                {
                    this.VMRuntimeDatas.Remove(runtimeData);
                }

            }

        }
        #region VMConfigData

        /// <summary>
        /// Read by subscription id for quota usage and cleanup; CurrentState and DesiredState drive
        /// which rows count and what cleanup marks.
        /// </summary>
        public DbSet<VMConfigData> VMConfigDatas { get; set; }

        #endregion

        #region VMRuntimeData

        /// <summary>
        /// Runtime rows reference their configuration through VMConfigDataId, which is how cleanup
        /// finds them.
        /// </summary>
        public DbSet<VMRuntimeData> VMRuntimeDatas { get; set; }

        #endregion

        #region CallLogData

        public DbSet<CallLogData> CallLogs { get; set; }

        #endregion

        #region OpLogData

        public DbSet<OperationLogData> OpLogs { get; set; }

        #endregion


    }

}
