/*
 * Caches subscription permission values in memory through a lazily created singleton, keyed by
 * subscription id and permission name. On a miss, the lookup reads the repository and stores the
 * result wrapped in SubscriptionPermissionObj. Later lookups for that key skip the store until the
 * ten-minute default expiry passes.
 */
using System;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Common.Cache
{
    public class SubscriptionPermissionObj
    {
        public SubscriptionPermission Permission { get; set; }

        public SubscriptionPermissionObj(SubscriptionPermission permission)
        {
            Permission = permission;
        }
    }

    //this caching is being added as we are now
    // querying the subscription permission data from db
    // a lot of times and is proving to be an overhead
    public class SubscriptionPermissionsCache : InMemoryCache<SubscriptionPermissionObj>
    {
        /// <summary>
        /// Created once, under syncRoot, by Instance using double-checked locking.
        /// </summary>
        static SubscriptionPermissionsCache instance;

        /// <summary>
        /// Permission name of the resource-group operations.
        /// </summary>
        public const string CacheRscGrpOpPermissions = "ResourceGroupOperations";

        SubscriptionPermissionsCache()
        {
        }

        static readonly object syncRoot = new Object();

        public static SubscriptionPermissionsCache Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SubscriptionPermissionsCache();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Example: subscription "s1" and permission "ResourceGroupOperations" give
        /// "SubscriptionPermissionsCacheItem_s1:ResourceGroupOperations"; the prefix keeps these
        /// keys apart in the shared default cache.
        /// </summary>
        public static string GetKey(string subscriptionId, string permissionName)
        {
            return $"SubscriptionPermissionsCacheItem_{subscriptionId}:{permissionName}";
        }

        public SubscriptionPermission GetOrFetchItem(IVConnectRepository context, string subscriptionId, string permissionName)
        {
            var cacheKey = GetKey(subscriptionId, permissionName);
            if (!Contains(cacheKey))
            {
                var subscriptionPermissionData = context.GetSubscriptionPermissionData(subscriptionId, permissionName);

                // A missing row is cached as Inherit, so the absence of data is remembered as
                // well.
                SubscriptionPermission permission = subscriptionPermissionData == null ? SubscriptionPermission.Inherit : subscriptionPermissionData.Permission;

                AddItem(cacheKey, new SubscriptionPermissionObj(permission));
            }

            var value = GetItem(cacheKey);
            return value.Permission;
        }
    }
}
