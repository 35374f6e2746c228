using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Subscription = SelbeLix.ApiClient.DataContracts.Subscription;
using SubscriptionState = Microsoft.WindowsAzurePack.Samples.DataContracts.SubscriptionState;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    /// <summary>
    /// Maps a stored subscription row back into the Subscription contract (SubscriptionsRepository):
    /// the reverse of its GetNewSubscriptionData and state mapping (1 Active, 2 Registered, 3 Suspended).
    /// </summary>
    internal static class SubscriptionDataMapper
    {
        public static Subscription Convert(SubscriptionData data, List<SubscriptionPermissionData> permissionsData)
        {
            return new Subscription
            {
                SubscriptionId = data.SubscriptionId,
                SubscriptionName = data.SubscriptionName,
                AdminId = data.AdminId,
                CoAdminIds = string.IsNullOrEmpty(data.CoAdminIds) ? null : data.CoAdminIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                LifeCycleState = data.LifeCycleState,
                LastErrorMessage = data.LastErrorMessage,
                State = data.State == 1 ? SubscriptionState.Active : data.State == 2 ? SubscriptionState.Registered : data.State == 3 ? SubscriptionState.Suspended : SubscriptionState.Unknown,
                QuotaSettings = new List<QuotaSetting>(),
            };
        }
    }
}
