/*
 * Collects quota-setting changes per subscription and applies them later in a scheduled pass. Sync
 * can be called from any thread. It queues a settings list only if it contains one of the three
 * shared-folder quota keys, under a static lock shared by all instances. Process drains the queue,
 * keeps only the last settings queued for each subscription, and runs UpdateSharedFoldersQuota for
 * each subscription one at a time, logging any exception instead of throwing it. The task is given
 * a 15-minute interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;

using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Platforms.IsilonOneFs
{
    public class UpdateSharedFoldersQuotaScheduledTask : ScheduledTaskBase
    {
        protected IVConnectRepositoryFactory _repositoryFactory;
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(15);
        private static readonly object QueueLock = new object();
        /// <summary>
        /// This queue is static, so every instance and every Sync call share it. Each entry pairs a
        /// subscription id with its full settings list.
        /// </summary>
        private static readonly Queue<KeyValuePair<string, List<QuotaSetting>>> SyncQueue = new Queue<KeyValuePair<string, List<QuotaSetting>>>();

        public UpdateSharedFoldersQuotaScheduledTask(IVConnectRepositoryFactory repositoryFactory) : base("", Interval)
        {
            _repositoryFactory = repositoryFactory;
        }

        public static void Sync(string subscriptionId, List<QuotaSetting> quotaSettings)
        {
            lock (QueueLock)
            {
                // Lists without any quota key are dropped, so unrelated setting changes never
                // trigger a quota rewrite.
                if (quotaSettings.Any(setting => setting.Key == "SharedFoldersGBQuota" || setting.Key == "MaxSharedFoldersCountQuota" || setting.Key == "PerSharedFolderGBQuota"))
                {
                    SyncQueue.Enqueue(new KeyValuePair<string, List<QuotaSetting>>(subscriptionId, quotaSettings));
                }
            }
        }

        public override void Process()
        {
            try
            {
                InternalProcess();
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError(string.Format("{0} - Exception:\n{1}", GetType().Name, ex));
            }
        }

        public void InternalProcess()
        {
            Dictionary<string, List<QuotaSetting>> syncQueue = null;
            lock (QueueLock)
            {
                if (SyncQueue.Count > 0)
                {
                    // Repeated subscriptions collapse to their latest entry. GroupBy keeps queue
                    // order within a group, so if sub1 was queued with A and then B, only B is
                    // applied. Clearing inside the lock means later Sync calls wait for the next
                    // run.
                    syncQueue = SyncQueue.GroupBy(sub => sub.Key).ToDictionary(sub => sub.Key, quota => quota.Last().Value);
                    SyncQueue.Clear();
                }
            }

            if (syncQueue == null)
            {
                return;
            }

            foreach (var subQuota in syncQueue)
            {
                FileShareService subService = IsilonRPSetting.CreateFileShareService(_repositoryFactory, subQuota.Key, true);
                // Wait blocks until each subscription finishes before the next one starts.
                // UpdateSharedFoldersQuota logs its own errors, so one subscription's failure does
                // not stop the others.
                Task.Run(() => subService.UpdateSharedFoldersQuota(subQuota.Key, subQuota.Value)).Wait();
            }
        }
    }
}
