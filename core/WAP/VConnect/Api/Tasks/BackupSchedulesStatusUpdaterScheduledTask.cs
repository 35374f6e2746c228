/*
 * Every 15 minutes, outside demo mode and only when the licensed product features include Backup,
 * this task collects the subscriptions that have a backup quota and resolves the distinct backup
 * connections they use. For Veeam connections, it then syncs backup schedules and restore points
 * into the database. DoProcess selects the subscriptions and holds a process-wide lock around
 * SyncBackupsFromServer. SyncBackupsFromServer works connection by connection, so one failing
 * server does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Api = SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class BackupSchedulesStatusUpdaterScheduledTask : VConnectScheduledTaskBase
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Static, so overlapping runs of any instance in the process sync one at a time.
        /// </summary>
        private static readonly object backupSchedulesStatusUpdaterLock = new object();

        #region Ctor

        public BackupSchedulesStatusUpdaterScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "BackupSchedulesStatusUpdaterScheduledTask", Interval)
        {
        }

        #endregion Ctor

        #region Public Methods

        public override void DoProcess()
        {
            if (Utils.IsDemoMode)
            {
                return;
            }

            using (var context = GetDataContext())
            {
                var allSubscriptions = context.Subscriptions.Where(s => s.IsDeleted == false).ToList();
                var backupSubscriptions = new List<SubscriptionData>();

                // Missing license information, or a feature list without Backup, ends the run
                // before anything is synced.
                var features = VConnectLicenseManager.GetProductFeatures(_repositoryFactory);
                if (features == null)
                {
                    return;
                }

                var productFeatureNames = features.EnabledFeatures.Select(ef => ef.Name);
                if (productFeatureNames == null)
                {
                    return;
                }

                if (!productFeatureNames.Contains("Backup"))
                {
                    return;
                }

                foreach (var subscription in allSubscriptions)
                {
                    var resourceQuota = subscription.TotalBackupJobsQuota;
                    // A quota of -1 or any positive value qualifies; 0 and other negative values
                    // leave the subscription out.
                    if (resourceQuota == -1 || resourceQuota > 0)
                    {
                        backupSubscriptions.Add(subscription);
                    }
                }

                try
                {
                    lock (backupSchedulesStatusUpdaterLock)
                    {
                        SyncBackupsFromServer(context, backupSubscriptions);
                    }
                }
                catch (Exception e)
                {
                    // Failures while gathering connections are logged and end this run's sync;
                    // failures for a single connection are caught lower down.
                    EventLogLogger.LogError($"Not able to sync backup schedules in DB. Error: {e.Message}. StackTrace: {e.StackTrace}");
                }
            }
        }
        
        #endregion Public Methods

        #region Private Methods

        private void SyncBackupsFromServer(IVConnectRepository context, List<SubscriptionData> backupSubscriptions)
        {
            // 600:Veeam, 700: CommVault
            var connectionsList = new List<BackupConnectionBasicInfo>();

            foreach (var subscription in backupSubscriptions)
            {
                var connections = BackupSchedulesService.GetBackupConnectionsInfo(context, subscription.SubscriptionId);
                connectionsList.AddRange(connections);
            }

            // Keeps the first entry per ConnectionId, so a server shared by several subscriptions
            // is synced once; e.g. connection 7 listed for subscriptions A and B yields one sync
            // call, which still receives the full subscription list.
            connectionsList = connectionsList.GroupBy(x => x.ConnectionId).Select(y => y.First()).ToList();

            foreach (var connection in connectionsList)
            {
                try
                {
                    switch (connection.ConnectionType)
                    {
                        case ConnectionTypeEnum.Veeam:
                            {
                                // Schedules are synced before restore points for the same
                                // connection and repository, and both get every backup
                                // subscription, not just the ones that listed this connection.
                                VeeamBackupSchedulesService.SyncVeeamBackupSchedules(_repositoryFactory, context, connection.ConnectionId, backupSubscriptions, connection.BackupRepositoryName);
                                VeeamBackupSchedulesService.SyncVeeamRestorePoints(_repositoryFactory, context, connection.ConnectionId, backupSubscriptions, connection.BackupRepositoryName);
                                break;
                            }
                        case ConnectionTypeEnum.Commvault:
                            {
                                // Commvault connections are accepted but nothing is synced for
                                // them, and other types fall through the switch untouched.
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Logging and continuing lets the remaining connections sync even when one
                    // server fails.
                    EventLogLogger.LogError("Exception while syncing the BackupJobs for backup Connection id: {0}\nException:\n{1}", connection.ConnectionId, ex.ToString());
                }
            }
        }

        #endregion Private Methods
    }
}
