/*
 * Keeps a shared queue of VM configurations whose runtime data needs refreshing, and drains it on
 * a schedule. Callers add or remove entries through the static access-list methods, and each entry
 * is stamped with the time it was added. DoProcess takes entries at least one interval old, skips
 * those whose cached data is fresh, and asks the runtime finder to refresh the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    public class VMStatusUpdaterScheduledTask : VConnectScheduledTaskBase
    {
        /// <summary>
        /// Serves as the run interval handed to the base class and as the minimum age an entry
        /// needs before DoProcess picks it up.
        /// </summary>
        private static readonly TimeSpan ScheduledTime = TimeSpan.FromSeconds(30);

        /// <summary>
        /// collection of vmconfigs to process, mapped to a time when it was added,
        /// avoid duplicate processing of the same vmconfig 
        /// </summary>
        private static readonly Dictionary<IVMConfigData, DateTime> _vmsToProcess =
            new Dictionary<IVMConfigData, DateTime>();

        /// <summary>
        /// Guards every read and write of the static dictionary, which all instances and the static
        /// methods share.
        /// </summary>
        private static readonly object LockSync = new object();

        public VMStatusUpdaterScheduledTask(IVConnectRepositoryFactory repositoryFactory) : base(repositoryFactory, "Provisioned VMRuntimeData Refresh Task", ScheduledTime) {}

        /// <summary>
        /// Refreshes runtime data for the VMs that were added to the access list
        /// </summary>
        public override void DoProcess()
        {
            // In demo mode nothing is fetched, and queued entries stay in the dictionary.
            if (Utils.IsDemoMode)
            {
                return;
            }
            DateTime processAsOf = DateTime.UtcNow;

            /// copy the list so that we don't hold a lock for 10 minutes
            List<KeyValuePair<IVMConfigData, DateTime>> vmsToProcess = null;
            lock (LockSync)
            {
                // Only entries added at or before one interval ago are taken, so an entry added 20
                // seconds before this run waits for a later run. Working on a snapshot lets the
                // loop below call the provider without holding the lock.
                vmsToProcess = _vmsToProcess.Where(vm => vm.Value <= processAsOf.Add(-ScheduledTime))
                                            .ToList();
            }

            using (var repo = _repositoryFactory.Create())
            {
                foreach (var vmToProcess in vmsToProcess)
                {
                    IVMConfigData config = vmToProcess.Key;

                    // first check runtime cache, if there was an update around the same time, do not fetch from provider
                    var vmRuntimeData = VMRuntimeCache.TryGetVMRunTimeDataFromCache(_repositoryFactory,
                                                                                    config.Id);
                    // Cached data updated within 25 seconds of processAsOf counts as fresh, so the
                    // entry is dropped without a provider call.
                    if (vmRuntimeData != null
                        && vmRuntimeData.LastUpdatedTime >= processAsOf.Add(-TimeSpan.FromSeconds(25)))
                    {
                        lock (LockSync)
                        {
                            _vmsToProcess.Remove(vmToProcess.Key);
                        }
                        continue;
                    }

                    // Only VMs whose current and desired states are both Created are refreshed;
                    // any other entry is simply removed below.
                    if (config.CurrentState == ResourceConfigState.Created
                        && config.DesiredState == ResourceConfigState.Created)
                    {
                        try
                        {
                            VMRuntimeDataFinder.FindVMRuntimeDataAndUpdateCache(_repositoryFactory, repo, config);
                        }
                        catch (Exception ex)
                        {
                            // Fatal exceptions end the run; other exceptions are logged so the
                            // remaining VMs are still processed.
                            if (ex.IsFatal())
                            {
                                throw;
                            }
                            EventLogLogger.LogWarning(
                                $"Unable to fetch runtime data for VMName {config.VMName} : Id {config.Id}  SubscriptionId {config.SubscriptionId}");
                        }
                    }
                    // The entry is removed whether the refresh succeeded, failed or was skipped by
                    // the state check.
                    lock (LockSync)
                    {
                        _vmsToProcess.Remove(vmToProcess.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Trigger a fetch of the specific VM's runtime data
        /// </summary>
        public static void TriggerRuntimeDataUpdateCache(IVConnectRepositoryFactory context, int vmConfigId)
        {
            Func<IVConnectRepositoryFactory, int, IVMRuntimeData> task =
                VMRuntimeDataFinder.FindVMRuntimeDataAndUpdateCache;
            // Starts the lookup asynchronously and returns at once, without waiting for the result
            // or collecting it.
            task.BeginInvoke(context, vmConfigId, null, null);
        }

        public static void AddToAccessList(IVMConfigData config)
        {
            lock (LockSync)
            {
                // Adding a config that is already queued only resets its timestamp, which delays
                // its processing by another full interval.
                _vmsToProcess[config] = DateTime.UtcNow;
            }
        }

        public static void RemoveFromAccessList(IVMConfigData config)
        {
            lock (LockSync)
            {
                // Removing a config that is not queued does nothing.
                if (_vmsToProcess.ContainsKey(config))
                {
                    _vmsToProcess.Remove(config);
                }
            }
        }
    }
}
