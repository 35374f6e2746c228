/*
 * Keeps VMs in sync for subscriptions that callers have recently flagged. It uses a static
 * in-memory table filled by AddSubscriptionToSyncList, and every 30 seconds a pass checks each
 * entry. Entries not accessed for 15 minutes are dropped. Entries last synced at least 5 minutes
 * ago are synced through SyncScheduledTask.AutoSyncVMsOfSubscription, outside the lock, and their
 * LastSyncTime is then stamped. A failure for one subscription is logged and does not stop the
 * others.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class VMSyncScheduledTask : VConnectScheduledTaskBase
    {
        static readonly TimeSpan SchedulerTaskRunInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Keyed by subscription id and shared by all callers and passes, so every read and write
        /// takes _subscriptionLocker.
        /// </summary>
        static readonly Dictionary<string, SubscriptionSyncStatus> _subscriptionSyncStatusList = new Dictionary<string, SubscriptionSyncStatus>();
        static readonly object _subscriptionLocker = new object();

        public VMSyncScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, name: "Sync VM by subscription",
            SchedulerTaskRunInterval)
        {
        }

        public override void DoProcess()
        {
            // One timestamp serves the whole pass, so every entry is judged against the same
            // instant.
            DoProcess(DateTime.UtcNow);
        }

        private void DoProcess(DateTime neededSyncTime)
        {
            var needRemoveItems = new List<string>();
            var needSyncItems = new List<string>();

            lock (_subscriptionLocker)
            {
                foreach (var item in _subscriptionSyncStatusList)
                {
                    var status = _subscriptionSyncStatusList[item.Key];
                    // Example with neededSyncTime 12:00: LastAccessTime 11:44 is removed;
                    // LastAccessTime 11:50 with LastSyncTime 11:54 is synced; LastSyncTime 11:56
                    // is left for a later pass.
                    if (status.LastAccessTime <= neededSyncTime - TimeSpan.FromMinutes(15))
                    {
                        needRemoveItems.Add(item.Key);
                    }
                    else if (status.LastSyncTime <= neededSyncTime - TimeSpan.FromMinutes(5))
                    {
                        needSyncItems.Add(item.Key);
                    }

                }

                // Removal waits until enumeration ends, because changing a Dictionary while
                // enumerating it throws.
                foreach (var removeKey in needRemoveItems)
                {
                    _subscriptionSyncStatusList.Remove(removeKey);
                }
            }


            // Syncs run without the lock, so a slow sync does not block AddSubscriptionToSyncList.
            foreach (var subscriptionId in needSyncItems)
            {
                try
                {
                    SyncScheduledTask.AutoSyncVMsOfSubscription(_repositoryFactory, subscriptionId);
                }
                catch (Exception ex)
                {
                    // Because the time is still stamped below, a failing subscription is retried
                    // after 5 minutes rather than on every 30-second pass.
                    EventLogLogger.LogError("VM Sync for current subscription: {0}, met exception: {1}.", subscriptionId, ex.ToString());
                    //ignore the exception.
                }
                lock (_subscriptionLocker)
                {
                    if (_subscriptionSyncStatusList.ContainsKey(subscriptionId))
                    {
                        // Stamped with the completion time, so the 5-minute wait counts from when
                        // the sync finished.
                        _subscriptionSyncStatusList[subscriptionId].LastSyncTime = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// A new entry gets LastSyncTime MinValue, so the next pass syncs it. An existing entry
        /// only refreshes LastAccessTime, which keeps it for another 15 minutes.
        /// </summary>
        static internal void AddSubscriptionToSyncList(DateTime now, string subId)
        {
            lock (_subscriptionLocker)
            {
                if (!_subscriptionSyncStatusList.ContainsKey(subId))
                {
                    var status = new SubscriptionSyncStatus
                    {
                        SubscriptionId = subId,
                        LastAccessTime = DateTime.UtcNow,
                        LastSyncTime = DateTime.MinValue
                    };
                    _subscriptionSyncStatusList.Add(subId, status);
                }
                else
                {
                    _subscriptionSyncStatusList[subId].LastAccessTime = DateTime.UtcNow;
                }
            }
        }
    }
}
