/*
 * Queues platform connections for syncing and, on each poll, syncs the virtual machines of every
 * subscription bound to a queued connection. Callers enqueue a connection with AddConnectionToSync
 * as an "id:type" key in a static list that all instances share, guarded by one lock. DoProcess
 * copies that list under the lock, syncs each key outside it, and then removes the keys it
 * handled. For each subscription found, a processor chosen by connection type fills a list of
 * operation logs, which is saved in one batch. AutoSyncVMsOfSubscription follows the same path but
 * starts from a subscription id instead of a connection.
 */
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Tasks.Sync;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class SyncScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Handed to the base constructor as the interval between polls.
        /// </summary>
        private static readonly TimeSpan SYNC_POLL_INTERVAL = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Pending keys in the form "connectionId:connectionType"; for example, connection 7 of
        /// type Azure becomes "7:Azure". The list is static, so every instance shares it, and each
        /// read or change of its contents happens under connectionsListLock.
        /// </summary>
        private static readonly List<string> connectionsToSyncList = new List<string>();
        private static readonly object connectionsListLock = new object();
        /// <summary>
        /// Adds the key only if it is absent, so repeated requests for the same connection before
        /// the next poll become a single sync.
        /// </summary>
        public static void AddConnectionToSync(int connectionId, ConnectionTypeEnum connectionType)
        {
            string key = connectionId + ":" + connectionType;
            lock (connectionsListLock)
            {
                if (!connectionsToSyncList.Contains(key))
                {
                    lock (connectionsListLock)
                    {
                        if (!connectionsToSyncList.Contains(key))
                        {
                            connectionsToSyncList.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the lock once per key rather than for the whole loop, so AddConnectionToSync can
        /// run between removals. Keys that are not in the list are skipped.
        /// </summary>
        public void RemoveConnectionsFromList(List<string> connectionsToRemove)
        {
            if (connectionsToSyncList == null)
            {
                return;
            }
            foreach (string connectionInfo in connectionsToRemove)
            {
                lock (connectionsListLock)
                {
                    if (connectionsToSyncList.Contains(connectionInfo))
                    {
                        connectionsToSyncList.Remove(connectionInfo);
                    }
                }
            }
        }

        public SyncScheduledTask(IVConnectRepositoryFactory repositoryFactory) :
            base(repositoryFactory, EsaProductName.DayDream_VConnect(), SYNC_POLL_INTERVAL)
        {
        }

        public override void DoProcess()
        {
            // In demo mode nothing is synced and the queue stays as it is.
            if (SelbeLix.WAP.Common.Utils.IsDemoMode)
            {
                return;
            }
            List<string> processedConnectionInfoList = new List<string>();
            List<string> pendingConnectionsList = new List<string>();
            // Copies the keys under the lock so the sync work, which calls out to platforms, runs
            // without holding it. Keys added after the copy stay queued for the next poll.
            lock (connectionsListLock)
            {
                if (connectionsToSyncList != null && connectionsToSyncList.Count > 0)
                {
                    pendingConnectionsList.AddRange(connectionsToSyncList);
                }
            }

            foreach (string connectionInfo in pendingConnectionsList)
            {
                try
                {
                    SyncConnection(connectionInfo);
                }
                catch (Exception ex)
                {
                    // The failure is logged with its key, and the loop moves on to the remaining
                    // connections.
                    EventLogLogger.LogError("OnRunTask: Error in syncing connection(s).", connectionInfo, ex);
                    // Do not throw, continue with other connection(s)
                }
                finally
                {
                    // Runs on failure too, so a connection that fails is removed from the queue
                    // instead of being retried on every poll.
                    processedConnectionInfoList.Add(connectionInfo);
                }
            }

            RemoveConnectionsFromList(processedConnectionInfoList);
        }

        private void SyncConnection(string connectionInfo)
        {
            // Splits the key on ':' into a connection id and an enum name; "7:Azure" yields 7 and
            // Azure. A malformed key throws here, and DoProcess logs it.
            int subscriptionConnectionId = int.Parse(connectionInfo.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0]);
            ConnectionTypeEnum subscriptionConnectionType = (ConnectionTypeEnum)Enum.Parse(typeof(ConnectionTypeEnum), connectionInfo.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1]);

            // One repository serves every subscription of this connection and is disposed once
            // they are all processed.
            using (IVConnectRepository repository = _repositoryFactory.Create())
            {
                // find the entry on which Auto Sync started
                List<Data.SubscriptionConnectionsData> subscriptionConnectionsDataList = repository.SubscriptionConnections.Where(sd => sd.ConnectionId == subscriptionConnectionId && (int)sd.ConnectionType == (int)subscriptionConnectionType).ToList();

                if (subscriptionConnectionsDataList != null)
                {
                    foreach (var subscriptionConnectionDataItem in subscriptionConnectionsDataList)
                    {
                        //---------------------------------- START: Sync Virtual Machines of Subscriptions -----------------------
                        SyncVMsOfSubscription(_repositoryFactory, subscriptionConnectionDataItem.SubscriptionId, repository, subscriptionConnectionId, subscriptionConnectionType);
                        //---------------------------------- END: Sync Virtual Machines of Subscriptions -----------------------
                    }
                }
            }
        }

        /// <summary>
        /// Syncs a single subscription against each connection it is bound to. Nothing is caught
        /// here, so the first exception stops the remaining connections and reaches the caller.
        /// </summary>
        internal static void AutoSyncVMsOfSubscription(IVConnectRepositoryFactory factory, string subscriptionId)
        {
            IVConnectRepository repository;

            using (repository = factory.Create())
            {
                // find the entry on which Auto Sync started
                List<SubscriptionConnectionsData> subscriptionConnectionsDataList = repository.SubscriptionConnections.Where(sd => sd.SubscriptionId == subscriptionId).ToList();

                foreach (var subscriptionConnectionDataItem in subscriptionConnectionsDataList)
                {
                    //---------------------------------- START: Sync Virtual Machines of Subscriptions -----------------------
                    SyncVMsOfSubscription(factory, subscriptionId, repository, subscriptionConnectionDataItem.ConnectionId, subscriptionConnectionDataItem.ConnectionType);
                    //---------------------------------- END: Sync Virtual machine of Subscriptions -----------------------
                }
            }

        }

        /// <summary>
        /// To be used by the poll/auto sync task
        /// </summary>
        internal static List<OperationLogData> SyncVMsOfSubscription(IVConnectRepositoryFactory factory, string subscriptionId, IVConnectRepository repository, int subscriptionConnectionId, ConnectionTypeEnum subscriptionConnectionType)
        {

            // Single throws if no subscription, or more than one, has this id.
            var subscriptionData = repository.Subscriptions.Single(sd => sd.SubscriptionId == subscriptionId);
            return SyncVMsOfSubscription(factory, subscriptionData, repository, subscriptionConnectionId, subscriptionConnectionType);
        }
        /// <summary>
        /// Chooses the sync processor by connection type and saves any logs it produces. The
        /// returned list holds the same entries that were written to OpLogs.
        /// </summary>
        internal static List<OperationLogData> SyncVMsOfSubscription(IVConnectRepositoryFactory factory, SubscriptionData subscription, IVConnectRepository repository, int subscriptionConnectionId, ConnectionTypeEnum subscriptionConnectionType)
        {
            List<OperationLogData> allLogs = new List<OperationLogData>();

            // Can be null when no platform connection matches; the value is passed on to the
            // processor unchanged.
            var platformConnectionData = repository.PlatformConnections.FirstOrDefault(x => x.ConnectionId == subscriptionConnectionId && (int)x.ConnectionType == (int)subscriptionConnectionType);

            switch (subscriptionConnectionType)
            {
                case ConnectionTypeEnum.VSphere:
                    {
                        VSphereConnectionSyncProcessor.SyncForSubscription(factory, subscription, platformConnectionData, allLogs, repository);
                        break;
                    }
                case ConnectionTypeEnum.Azure:
                    {
                        AzureConnectionSyncProcessor.SyncForSubscription(factory, subscription, platformConnectionData, allLogs, repository);
                        break;
                    }
                case ConnectionTypeEnum.SpfVmCloud:
                    {
                        SpfConnectionSyncProcessor.SyncForSubscription(factory, subscription, platformConnectionData, allLogs, repository);
                        break;
                    }
                // An unsupported connection type syncs nothing and adds an error entry instead.
                // Its ResourceId falls back to FolderName when ResourcePoolName is null.
                default:
                    string errorMsg = string.Format("Invalid subscriptionConnectionType id ({0}) for subscription connection id ({1})", subscriptionConnectionType, subscriptionConnectionId);
                    OperationLogData logData = new OperationLogData
                    {
                        LogLevel = "Error",
                        OpMessage = errorMsg,
                        OpTime = DateTime.UtcNow,
                        ResourceType = "Tenant",
                        ResourceName = subscription.SubscriptionId,
                        SubscriptionId = subscription.SubscriptionId,
                        Timestamp = DateTime.UtcNow,
                        UserId = subscription.AdminId,
                        ResourceId = subscription.ResourcePoolName ?? subscription.FolderName
                    };
                    allLogs.Add(logData); 
                    break;
            }

            // SaveChanges is called only when there is at least one log, so a sync that produced
            // no logs writes nothing here.
            if (allLogs.Count > 0)
            {
                repository.OpLogs.AddRange(allLogs);
                repository.SaveChanges();
            }

            return allLogs;
        }        
    }
}
