/*
 * Keeps a process-wide cache of VM config lists keyed by subscription ID. Callers can drop a whole
 * subscription, drop one config or replace one config. Two locks guard it: a shared lock covers
 * the dictionaries, and each cached list is also locked on its own while it is edited. Removal and
 * update only act on subscriptions that already have a cached list, and return silently otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Engine.Queues;
using System;
namespace SelbeLix.WAP.VConnect.Api.Engine
{
    /// <summary>
    /// This class maintains the cache of VM config data per subscription.
    /// </summary>
    public class SubscriptionConfigUpdater
    {
        public SubscriptionConfigUpdater()
        {
        }

        /// <summary>
        /// Static, so every caller shares one cache; in this class both dictionaries are keyed by
        /// subscription ID and are only touched under s_SubscriptionIdVMConfigCacheSync.
        /// </summary>
        private static Dictionary<string, DateTime> s_cacheLastCheckedTime = new Dictionary<string, DateTime>();
        private static Dictionary<string, List<IVMConfigData>> s_subscriptionIdVMConfigCache = new Dictionary<string, List<IVMConfigData>>();
        private static object s_SubscriptionIdVMConfigCacheSync = new object();

        /// <summary>
        /// Invalidates VMConfig cache for given subscriptionId.
        /// </summary>
        /// <param name="subscriptionId"></param>
        public static void InvalidateVMConfigCache(string subscriptionId)
        {
            lock (s_SubscriptionIdVMConfigCacheSync)
            {
                List<IVMConfigData> configs;
                if (s_subscriptionIdVMConfigCache.TryGetValue(subscriptionId, out configs))
                {
                    // Taking the list's lock first makes the removal wait until any thread editing
                    // that list through the methods below has finished.
                    lock (configs)
                    {
                        s_subscriptionIdVMConfigCache.Remove(subscriptionId);
                    }
                    s_cacheLastCheckedTime.Remove(subscriptionId);
                }
            }
        }

        /// <summary>
        /// Removes given vmConfig from cache.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="vmConfigId"></param>
        public static void RemoveVMConfigFromCache(string subscriptionId, int vmConfigId)
        {
            List<IVMConfigData> configs;
            lock (s_SubscriptionIdVMConfigCacheSync)
            {
                // The shared lock is released once the list is found; the edit holds only that
                // list's lock, so edits to different subscriptions do not block each other.
                if (!s_subscriptionIdVMConfigCache.TryGetValue(subscriptionId, out configs)) return;
            }
            lock (configs)
            {
                var vmConfig = configs.FirstOrDefault(x => x.Id == vmConfigId);
                configs.Remove(vmConfig);
            }
        }

        /// <summary>
        /// Updates given vmConfig in cache.
        /// </summary>
        /// <param name="vmConfig"></param>
        public static void UpdateVMConfigCache(IVMConfigData vmConfig)
        {
            List<IVMConfigData> configs;
            lock (s_SubscriptionIdVMConfigCacheSync)
            {
                if (!s_subscriptionIdVMConfigCache.TryGetValue(vmConfig.SubscriptionId, out configs)) return;
            }
            lock (configs)
            {
                var existingVMConfig = configs.FirstOrDefault(x => x.Id == vmConfig.Id);
                // Replacing is remove-then-add, so an updated config moves to the end of the list,
                // a config whose state is Removed is only taken out, and a config not yet listed
                // is simply appended.
                configs.Remove(existingVMConfig);
                if (vmConfig.CurrentState != ResourceConfigState.Removed)
                {
                    configs.Add(vmConfig);
                }
            }
        }
    }
}
