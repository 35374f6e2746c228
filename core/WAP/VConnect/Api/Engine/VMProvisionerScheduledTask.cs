/*
 * Every five seconds, prunes tracked background tasks that have finished or have run longer than
 * ProcessTimeout. It then starts a background pass that cleans up deleted subscriptions, but only
 * when no tracked task remains. The task dictionary is instance state used only from DoProcess,
 * while the timeouts are static and can be raised by the constructor from an application setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    /// <summary>
    /// Runs every 5 seconds and starts at most one cleanup task per tick, only while no earlier
    /// cleanup task is still tracked as running.
    /// </summary>
    public class VMProvisionerScheduledTask : VConnectScheduledTaskBase
    {
        private static TimeSpan Interval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Default age after which a tracked task is treated as stuck; it is static, so a higher
        /// value set by any constructor applies to every instance.
        /// </summary>
        private static TimeSpan ProcessTimeout = TimeSpan.FromMinutes(30);
        private static TimeSpan VMCreateProgressTimeoutMinutes;

        /// <summary>
        /// Maximum number of VMs to provision in parallel
        /// </summary>
        private const int MaxDegreeOfParallelism = 20;
        /// <summary>
        /// Counts consecutive ticks in which every slot was taken; reset as soon as a slot is free.
        /// </summary>
        private int consecutiveSlotUnavailability = 0;

        /// <summary>
        /// Tracks currently running tasks and there start times
        /// </summary>
        private readonly Dictionary<Task, DateTime> runningTasks = new Dictionary<Task, DateTime>();

        public VMProvisionerScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "VMProvisionerScheduledTask", Interval, ProcessTimeout)
        {
            int vmCreateTimeoutMinutes;
            // If the setting cannot be parsed the value becomes 0, giving a zero timeout that
            // never exceeds ProcessTimeout and so changes nothing.
            Int32.TryParse(Utils.TryGetAppSetting("VMCreateTimeoutMinutes", "10"), out vmCreateTimeoutMinutes);
            VMCreateProgressTimeoutMinutes = TimeSpan.FromMinutes(vmCreateTimeoutMinutes);
            // Example: a setting of 45 raises both the static limit and the instance value from 30
            // to 45 minutes; a setting of 10 leaves them at 30.
            if (VMCreateProgressTimeoutMinutes > ProcessTimeout)
            {
                // Increase the process timeout only if specified higher explicitly
                ProcessTimeout = VMCreateProgressTimeoutMinutes;
                // The base constructor already received the old value, so the instance property is
                // updated as well.
                this.ProcessTimeOut = VMCreateProgressTimeoutMinutes;
            }
        }

        public override void DoProcess()
        {
            List<Task> completedTasks = new List<Task>();
            // Finished tasks are collected first and removed afterwards, because removing entries
            // from a Dictionary while enumerating it throws.
            foreach (KeyValuePair<Task, DateTime> runningTask in this.runningTasks)
            {
                if (runningTask.Key.IsCanceled || runningTask.Key.IsCompleted || runningTask.Key.IsFaulted
                    || runningTask.Key.Status == TaskStatus.RanToCompletion
                    || runningTask.Key.Status == TaskStatus.Faulted
                    || runningTask.Key.Status == TaskStatus.Canceled)
                {
                    completedTasks.Add(runningTask.Key);
                }
                else if (runningTask.Value < DateTime.UtcNow - ProcessTimeout)
                {
                    // Task is stuck.
                    completedTasks.Add(runningTask.Key);
                }
            }

            foreach (Task th in completedTasks)
            {
                this.runningTasks.Remove(th);
                try
                {
                    // Task.Dispose throws for a task that has not finished, such as a stuck one;
                    // the empty catch absorbs that, and the task keeps running but no longer
                    // occupies a slot.
                    th.Dispose();
                }
                catch (Exception)
                {
                }
            }

            // Exit if all the slots are occupied
            if (MaxDegreeOfParallelism - this.runningTasks.Count <= 0)
            {
                // Logs on every 100th consecutive busy tick, about every 500 seconds at the
                // five-second interval.
                if (++this.consecutiveSlotUnavailability % 100 == 0)
                {
                    EventLogLogger.LogError(
                        string.Format("{0}: No available task slots for processing for a long. All the slots are busy. MaxSlots: {1}",
                        this._taskName, MaxDegreeOfParallelism));
                }
                return;
            }

            this.consecutiveSlotUnavailability = 0;

            // A new cleanup pass starts only when no earlier pass is still running, so parallel
            // passes do not pick up the same deleted subscription.
            if (this.runningTasks.Count > 0)
            {
                return;
            }

            // Runs on the thread pool with its own repository context, which is disposed when the
            // pass ends.
            Task newTask = Task.Factory.StartNew(() =>
            {
                using (IVConnectRepository context = GetDataContext())
                {
                    // The matching subscriptions are materialized into a list before any cleanup
                    // runs against the same context.
                    foreach (SubscriptionData subscription in context.Subscriptions.Where(s => s.IsDeleted == true && s.IsCleanupCompletedAfterDelete == false).ToList())
                    {
                        new SubscriptionCleanup().Cleanup(subscription, context);
                    }
                }
            });

            // A task that has already finished is not tracked, so the next tick may start a new
            // pass at once.
            if (!newTask.IsCompleted)
            {
                this.runningTasks.Add(newTask, DateTime.UtcNow);
            }
        }

        private void CreateOrDeleteVM(int vmConfigId)
        {
            using (IVConnectRepository context = GetDataContext())
            {
                IVMConfigData theVMConfig = context.VMConfigDatas.Single(v => v.Id == vmConfigId);
                if (theVMConfig.DesiredState == ResourceConfigState.Created)
                {
                    throw new ApplicationException("VM Creation has been moved as a Deployment op"); 
                }
                else if (theVMConfig.DesiredState == ResourceConfigState.Deleted)
                {
                    // Handled by UpdateAzurePack2State
                }
            }
        }
    }
}
