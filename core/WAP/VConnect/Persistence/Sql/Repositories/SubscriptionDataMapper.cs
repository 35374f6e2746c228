/*
 * Rebuilds a Subscription from its stored row and permission rows. Scalar fields are copied, and
 * the stored state number becomes a SubscriptionState. The comma-joined co-admin text becomes a
 * list. Permissions that are explicitly allowed or denied are packed as JSON into a single quota
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    /// <summary>
    /// Turns a stored subscription row and its permission rows back into the Subscription
    /// contract: the reverse of SubscriptionsRepository's mapping (stored state 1 Active,
    /// 2 Registered, 3 Suspended; co-admins comma-joined; the tenant operation permissions as the
    /// "TenantOperationCommands" quota setting, a JSON list of SubscriptionPermissionQuotaIn).
    /// </summary>
    public static class SubscriptionDataMapper
    {
        public static Subscription Convert(SubscriptionData data, List<SubscriptionPermissionData> permissions)
        {
            // CoAdminIds is split on commas with empty entries dropped, so "a,,b" gives ["a",
            // "b"]. Null or empty text gives an empty list, never null. QuotaSettings always
            // starts empty and non-null.
            var subscription = new Subscription
            {
                SubscriptionId = data.SubscriptionId,
                SubscriptionName = data.SubscriptionName,
                AdminId = data.AdminId,
                LastErrorMessage = data.LastErrorMessage,
                LifeCycleState = data.LifeCycleState,
                State = ToSubscriptionState(data.State),
                CoAdminIds = string.IsNullOrEmpty(data.CoAdminIds)
                    ? new List<string>()
                    : data.CoAdminIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                QuotaSettings = new List<QuotaSetting>()
            };

            // A null permission list counts as empty. Only Allowed and Denied rows survive, and
            // any other permission value is dropped. Allowed maps to IsAllowed true and Denied to
            // false.
            var permissionQuotas = (permissions ?? new List<SubscriptionPermissionData>())
                .Where(p => p.Permission == SubscriptionPermission.Allowed || p.Permission == SubscriptionPermission.Denied)
                .Select(p => new SubscriptionPermissionQuotaIn { PermissionName = p.PermissionName, IsAllowed = p.Permission == SubscriptionPermission.Allowed })
                .ToList();
            // The "TenantOperationCommands" setting is added only when at least one permission
            // survived. With none, QuotaSettings stays empty and the key is absent rather than
            // holding "[]".
            if (permissionQuotas.Count > 0)
            {
                subscription.QuotaSettings.Add(new QuotaSetting { Key = "TenantOperationCommands", Value = JsonConvert.SerializeObject(permissionQuotas) });
            }

            return subscription;
        }

        /// <summary>
        /// Only 1 and 3 have their own cases. Every other value, such as 0, 2 or 99, falls to
        /// Registered.
        /// </summary>
        private static SubscriptionState ToSubscriptionState(int state)
        {
            switch (state)
            {
                case 1:
                    return SubscriptionState.Active;
                case 3:
                    return SubscriptionState.Suspended;
                default:
                    return SubscriptionState.Registered;
            }
        }
    }
}
