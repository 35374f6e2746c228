/*
 * Keeps one process-wide, lock-guarded dictionary of VM runtime data keyed by context key and VM
 * config id, and writes fresh runtime data to the data store before caching it. Platform finders
 * pass the VM info they fetched to UpdateVMRuntimeDataInDbAndCache, or call
 * UpdateVmNotFoundInDbAndCache when nothing was found. Readers use the TryGet methods:
 * TryGetVMRuntimeData triggers a scheduled refresh on a miss and returns null, while the
 * config-data overload instead falls back to the stored runtime row. The power-operation methods
 * only patch the power state of an entry that is already cached.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.VmRuntime
{
    /// <summary>
    ///     Updates, Removes and gets Cached VM runtime data
    /// </summary>
    internal class VMRuntimeCache
    {
        /// <summary>
        /// Static, so it is shared by every caller in the process; entries have no expiry here and
        /// leave only through RemoveVMFromRuntimeCache or by being overwritten. Keys look like
        /// "A-42" for context key "A" and config id 42.
        /// </summary>
        private static readonly Dictionary<string, IVMRuntimeData> _vmRuntimeDataCache = new Dictionary<string, IVMRuntimeData>();
        /// <summary>
        /// One lock guards every read and write of the dictionary, because Dictionary is not safe
        /// for concurrent mutation.
        /// </summary>
        private static readonly object _vmRuntimeLocker = new object();

        /// <summary>
        /// This method gets the right runtimeData out from snapshot, (lock protected)
        /// It triggers UpdateNow task if runtimeData out of snapshot is 
        ///             old either for any reason due to requests for 30 sec or having not in snapshot, 
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="vmConfigId"> Is the Id for the vmConfig, for which runtime data would be placed.</param>
        /// <returns>runtimeData out from snapshot</returns>
        public static IVMRuntimeData TryGetVMRuntimeData(IVConnectRepositoryFactory vConnectRepositoryFactory, int vmConfigId)
        {
            var key = GetVMRuntimeDataCacheKey(vConnectRepositoryFactory, vmConfigId);
            lock (_vmRuntimeLocker)
            {
                if (_vmRuntimeDataCache.ContainsKey(key))
                {
                    // Returns the cached object itself, so later in-place changes such as
                    // UpdateRuntimePowerStateInCache are seen by anyone holding it.
                    return _vmRuntimeDataCache[key];
                }
            }

            // Runs outside the lock. On a miss this method returns null whatever the trigger does,
            // so callers must handle null until a later refresh fills the entry.
            VMStatusUpdaterScheduledTask.TriggerRuntimeDataUpdateCache(vConnectRepositoryFactory, vmConfigId);
            return null;
        }

        /// <summary>
        /// This method places the given runtimeData in the cache, (lock protected)
        /// </summary>
        /// <param name="vConnectRepository">IVConnectRepository</param>
        /// <param name="vmConfigId"> Is the Id for the vmConfig, for which runtime data would be placed.</param>
        /// <param name="runtimeData">runtime data to be cached</param>
        public static void UpdateRuntimeDataInCache(IVConnectRepository vConnectRepository, int vmConfigId, IVMRuntimeData runtimeData)
        {
            var key = GetVMRuntimeDataCacheKey(vConnectRepository, vmConfigId);
            lock (_vmRuntimeLocker)
            {
                // The indexer adds or overwrites. A null runtimeData is stored as a real entry, so
                // later lookups find the key and return null without triggering a refresh.
                _vmRuntimeDataCache[key] = runtimeData;
            }
        }

        /// <summary>
        /// Does not touch the cache; it marks the config as not found, writes an event log warning
        /// and an op log row, then saves.
        /// </summary>
        public static void UpdateVmNotFoundInDbAndCache(IVConnectRepository repository, IVMConfigData vmConfig, string logMessage = null)
        {
            // These changes to the passed config are persisted by the SaveChanges call below,
            // together with the op log.
            vmConfig.CurrentState = ResourceConfigState.VmNotFoundOrDeleted;
            vmConfig.OperationStatus = ResourceConfigOperationStatus.Error;

            var logMsg = "OpsProvServerNotFound";
            EventLogLogger.LogWarning(string.Format("VM object: [{0}], [{1}][{2}] {3}", vmConfig.VMName, vmConfig.Id, vmConfig.SubscriptionId, logMessage));
            // The op log text is the fixed prefix plus ": " and the message; a null message leaves
            // it ending in ": ".
            var opLog = VConnectDataContext.GetOpLogForVMConfig(vmConfig, logMsg + ": " + logMessage);
            repository.OpLogs.Add(opLog);

            repository.SaveChanges();
        }

        public static IVMRuntimeData UpdateVMRuntimeDataInDbAndCache(IVConnectRepository repository, IVMConfigData vmConfig, VMInfoOut vmInfo)
        {
            // A null VM info leaves both the store and any existing cache entry unchanged, which
            // is why finders can call this right after recording a not-found VM.
            if (vmInfo == null)
            {
                return null;
            }

            var runtimeDevices = vmInfo.RuntimeDevices;
            var vmRuntimeDevices = new List<VMRuntimeDevicesData>();
            if (runtimeDevices != null)
            {
                // Each runtime device becomes a row tied to the config id, with its Information
                // serialized to JSON.
                foreach (var runtimeDevice in runtimeDevices)
                {
                    var vmRuntimeDevice = new VMRuntimeDevicesData
                    {
                        DeviceName = runtimeDevice.Name,
                        DeviceType = runtimeDevice.Type,
                        VMConfigDataId = vmConfig.Id,
                        CustomPropertiesString = JsonConvert.SerializeObject(runtimeDevice.Information)
                    };
                    vmRuntimeDevices.Add(vmRuntimeDevice);
                }
            }

            // Memory is cast to int, VMId repeats the VM name, and ToolsStatus is always set to
            // toolsNotInstalled, whatever the platform reports.
            var vmRuntimeData = new VMRuntimeData
            {
                ComputerName = vmInfo.Name,
                ConfigMemoryMB = (int) vmInfo.ConfigMemoryMB,
                ConfigNumCpu = vmInfo.ConfigNumCpu,
                GuestFamily = vmInfo.GuestFamily,
                GuestFullName = vmInfo.GuestFullName,
                GuestGuestState = vmInfo.GuestGuestState,
                GuestOperationsReady = vmInfo.GuestOperationsReady,
                IpAddress = vmInfo.IpAddress,
                NumDisks = vmInfo.NumDisks,
                RuntimePowerState = vmInfo.RuntimePowerState,
                VMConfigDataId = vmConfig.Id,
                VMId = vmInfo.Name,
                ToolsStatus = VirtualMachineToolsStatus.toolsNotInstalled,
                VMDevices = vmRuntimeDevices
            };

            // Custom properties are kept as indented JSON only when present; otherwise the string
            // is left unset.
            if (vmInfo.CustomProperties != null)
            {
                vmRuntimeData.CustomPropertiesString = JsonConvert.SerializeObject(vmInfo.CustomProperties, Formatting.Indented);
            }

            // The service's result, not the locally built object, is what goes into the cache.
            var cacheData = VirtualMachinesService.UpdateVMRuntimeData(repository, vmRuntimeData, vmConfig);
            var vmConfigDbData = repository.GetVMConfig(vmConfig.SubscriptionId, vmConfig.Id);
            // UniqueId is only backfilled when the stored value is empty, so an existing id is
            // never overwritten here.
            if (string.IsNullOrEmpty(vmConfigDbData.UniqueId))
            {
                vmConfigDbData.UniqueId = vmInfo.UniqueId;
                repository.SaveChanges();
            }
            // The cache is updated only after the data store writes, so a failed write leaves the
            // old cache entry in place.
            UpdateRuntimeDataInCache(repository, vmConfig.Id, cacheData);

            // Callers get the locally built runtime data, which may be a different object from the
            // one cached above.
            return vmRuntimeData;
        }

        public static void UpdateRuntimeCacheForPowerOp(IVConnectRepository vConnectRepository, int vmConfigId, string runtimeState)
        {
            // The service decides how the state string maps to a power state; this method only
            // applies it to the cache.
            ResourceRuntimeState powerState = VirtualMachinesService.GetPowerState(runtimeState);
            UpdateRuntimePowerStateInCache(vConnectRepository, vmConfigId, powerState);
        }

        public static void UpdateRuntimeCacheForPowerOpAzure(IVConnectRepository vConnectRepository, int vmConfigId, string runtimeState)
        {
            ResourceRuntimeState powerState = ResourceRuntimeState.Unknown;
            // Mapping is case-insensitive. A null runtimeState throws here. Any state not listed
            // becomes Unknown.
            switch (runtimeState.ToLower())
            {
                case "stopped":
                    powerState = ResourceRuntimeState.Stopped;
                    break;
                // A VM that is still starting is already recorded as Running, and one that is
                // pausing as Suspended.
                case "starting":
                case "running":
                    powerState = ResourceRuntimeState.Running;
                    break;
                case "pausing":
                case "paused":
                    powerState = ResourceRuntimeState.Suspended;
                    break;
                default:
                    powerState = ResourceRuntimeState.Unknown;
                    break;
            }
            UpdateRuntimePowerStateInCache(vConnectRepository, vmConfigId, powerState);
        }

        /// <summary>
        /// Only an existing entry is changed, in place and under the lock; without a cached entry
        /// this does nothing and the data store is never touched.
        /// </summary>
        public static void UpdateRuntimePowerStateInCache(IVConnectRepository vConnectRepository, int vmConfigId, ResourceRuntimeState powerState)
        {
            var key = GetVMRuntimeDataCacheKey(vConnectRepository, vmConfigId);
            lock (_vmRuntimeLocker)
            {
                if (_vmRuntimeDataCache.ContainsKey(key))
                {
                    _vmRuntimeDataCache[key].RuntimePowerState = powerState;
                }
            }


        }

        /// <summary>
        /// Same lookup as TryGetVMRuntimeData, but a miss only returns null and triggers no
        /// refresh.
        /// </summary>
        public static IVMRuntimeData TryGetVMRunTimeDataFromCache(IVConnectRepositoryFactory vConnectRepositoryFactory, int vmConfigId)
        {
            var key = GetVMRuntimeDataCacheKey(vConnectRepositoryFactory, vmConfigId);
            lock (_vmRuntimeLocker)
            {
                if (_vmRuntimeDataCache.ContainsKey(key))
                {
                    return _vmRuntimeDataCache[key];
                }
            }

            return null;
        }

        /// <summary>
        /// On a cache miss this falls back to the first stored runtime row for the config id and
        /// caches it.
        /// </summary>
        public static IVMRuntimeData TryGetVMRunTimeDataFromCache(IVConnectRepositoryFactory vConnectRepositoryFactory, IVMConfigData vmConfigData)
        {
            IVMRuntimeData runTimeData = TryGetVMRunTimeDataFromCache(vConnectRepositoryFactory, vmConfigData.Id);

            if (runTimeData == null)
            {
                using (var repository = vConnectRepositoryFactory.Create())
                {
                    runTimeData = repository.VMRuntimeDatas.FirstOrDefault(obj => obj.VMConfigDataId == vmConfigData.Id);
                    if (runTimeData != null)
                    {
                        var key = GetVMRuntimeDataCacheKey(vConnectRepositoryFactory, vmConfigData.Id);
                        lock (_vmRuntimeLocker)
                        {
                            // Another thread may have filled the entry between the two lock
                            // sections; the check keeps that newer value, though this call still
                            // returns the stored row.
                            if (!_vmRuntimeDataCache.ContainsKey(key))
                            {
                                _vmRuntimeDataCache[key] = runTimeData;
                            }
                        }
                    }
                }
            }

            return runTimeData;
        }

        /// <summary>
        /// Removes the VM from Runtime cache (safe for null ops)
        /// </summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="vmConfigData">vm configuration data</param>
        public static void RemoveVMFromRuntimeCache(IVConnectRepositoryFactory vConnectRepositoryFactory, IVMConfigData vmConfigData)
        {
            // A missing key is a no-op, so removing an uncached VM is harmless.
            var key = GetVMRuntimeDataCacheKey(vConnectRepositoryFactory, vmConfigData.Id);
            lock (_vmRuntimeLocker)
            {
                if (_vmRuntimeDataCache.ContainsKey(key))
                {
                    _vmRuntimeDataCache.Remove(key);
                }
            }
        }

        /// <summary>Creates key for Cache entry</summary>
        /// <param name="vConnectRepositoryFactory">IVConnectRepositoryFactory</param>
        /// <param name="vmConfigId">is the Id for the vmConfig, which runtime data would be placed.</param>
        /// <returns>key for cache entry</returns>
        private static string GetVMRuntimeDataCacheKey(IVConnectRepositoryFactory vConnectRepositoryFactory, int vmConfigId)
        {
            // Both key overloads must use the same format so readers that key by factory and
            // writers that key by repository reach the same entry.
            return string.Format("{0}-{1}", vConnectRepositoryFactory.ContextKey, vmConfigId);
        }
        
        /// <summary>Creates key for Cache entry</summary>
        /// <param name="vConnectRepository">IVConnectRepository</param>
        /// <param name="vmConfigId">is the Id for the vmConfig, which runtime data would be placed.</param>
        /// <returns>key for cache entry</returns>
        private static string GetVMRuntimeDataCacheKey(IVConnectRepository vConnectRepository, int vmConfigId)
        {
            // Must match the factory overload's format exactly; for context key "A" and id 42 both
            // give "A-42".
            return string.Format("{0}-{1}", vConnectRepository.ContextKey, vmConfigId);
        }
    }
}
