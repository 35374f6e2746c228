/*
 * Stores per-subscription permission flags. AddOrUpdateSubscriptionPermissions turns a JSON array
 * of permission entries into individual upserts under the TenantVMOperations category, evicting
 * each permission's cache entry before writing it. AddOrUpdateSubscriptionPermission performs the
 * upsert itself and saves after every entry.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common.Cache;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    public class SubscriptionPermissionsRepository
    {
        private readonly IVConnectRepository _dbContext;
        public SubscriptionPermissionsRepository(IVConnectRepository dbContext)
        {
            _dbContext = dbContext;
        }

        public void AddOrUpdateSubscriptionPermissions(string permissionsJsonStr, string subscriptionId, bool isAdd = false)
        {
            // Parse the Permissions string and store in Subscriptions Permissions Repo.
            // Deserolize json string to List<SubscriptionPermissionQuotaIn>
            var permissionsListData = JsonConvert.DeserializeObject<List<SubscriptionPermissionQuotaIn>>(permissionsJsonStr);

            // Check if anything was parsed.
            if (permissionsListData == null)
            {
                EventLogLogger.LogError("AddOrUpdateSubscriptionPermissions: Unable to parse the Tenant Operations Permisions quota string: {0}, SubscriptionId: {1}", permissionsJsonStr, subscriptionId);
                return;
            }

            EventLogLogger.LogInfo("AddOrUpdateSubscriptionPermissions: Parsed Permissions from Quota setting 'SubscriptionPermission'. SubscriptionId: {0}, Permissions: {1}", subscriptionId, permissionsJsonStr);
            // Foreach of the parsed Permissions as SubscriptionPermissionQuotaIn Add or Update permissions.
            foreach (var perm in permissionsListData)
            {
                // The boolean IsAllowed maps to one of two enum values, so no other permission
                // state can come from this path.
                var permission = perm.IsAllowed ? SubscriptionPermission.Allowed : SubscriptionPermission.Denied;
                var permissionInptData = new SubscriptionPermissionIn
                {
                    SubscriptionId = subscriptionId,
                    PermissionName = perm.PermissionName,
                    Permission = permission,
                    Category = "TenantVMOperations"
                };
                // Removing the cached entry means the next read of this permission is not served
                // from the old cached value.
                var cacheKeyToRemove = SubscriptionPermissionsCache.GetKey(subscriptionId, perm.PermissionName);
                SubscriptionPermissionsCache.Instance.RemoveItem(cacheKeyToRemove);
                // Each entry is saved on its own, so if the list names the same permission twice,
                // the later entry's value is the one that remains stored.
                AddOrUpdateSubscriptionPermission(permissionInptData);
            }

        }

        public void AddOrUpdateSubscriptionPermission(SubscriptionPermissionIn input)
        {
            // The pair of subscription Id and permission name is the lookup key.
            var subscriptionPermissionData = _dbContext.GetSubscriptionPermissionData(input.SubscriptionId, input.PermissionName);
            if (subscriptionPermissionData == null)
            {
                subscriptionPermissionData = new SubscriptionPermissionData()
                {
                    SubscriptionId = input.SubscriptionId,
                    PermissionName = input.PermissionName,
                    Permission = input.Permission,
                    Category = input.Category
                };
                _dbContext.SubscriptionsPermissions.Add(subscriptionPermissionData);
                EventLogLogger.LogInfo("AddOrUpdateSubscriptionPermission: Existing permissions Not Found; Creating New. SubscriptionId: {0}, Permission: {1}", input.SubscriptionId, input.PermissionName);
            }
            else
            {
                // Only Permission is updated on an existing row; its Category keeps the value it
                // was created with.
                subscriptionPermissionData.Permission = input.Permission;
                EventLogLogger.LogInfo("AddOrUpdateSubscriptionPermission: Found existing permissions; updating. SubscriptionId: {0}, Permission: {1}", input.SubscriptionId, input.PermissionName);
            }

            // Saves immediately, so each call is a separate write.
            _dbContext.SaveChanges();
        }

    }
}
